/// <summary>
/// Byte counts sent to and received from one UDP endpoint, as signed ints.
/// </summary>
public struct UdpEndpointStats {
	public UdpKit.UdpEndPoint Endpoint;
	public int BytesSent;
	public int BytesReceived;
}
