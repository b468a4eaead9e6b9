namespace Base.Web
{
	/// <summary>
	/// A failed HTTP call: the status code (503 when the server could not be reached) and its message.
	/// </summary>
	public class HttpError
	{
		public readonly int Code;
		public readonly string Message;

		public HttpError(int code, string message)
		{
			this.Code = code;
			this.Message = message;
		}
	}
}
