/*
 * Pairs a UdpSession with the SessionDescriptorToken that came with it, so both travel together;
 * the host name and endpoint are read through to the wrapped session on every access.
 */
using Bolt;
using LitJson;
using UdpKit;
using UnityEngine;
using bolt = Bolt;
using maths = UnityEngine.Mathf;
using UnityEngine.Networking;
using System.Runtime.Serialization.Formatters.Binary;

namespace ylands.mp
{
    public class SessionInfo
    {
        public UdpSession Session { get; private set; }
        public string HostName { get { return Session.HostName; } }
        /// <summary>
        /// Uses the WAN endpoint whenever HasWan is true and the LAN endpoint otherwise.
        /// </summary>
        public UdpEndPoint EndPoint { get { return Session.HasWan ? Session.WanEndPoint : Session.LanEndPoint; } }
        public SessionDescriptorToken Descriptor { get; private set; }

        public SessionInfo(UdpSession session, SessionDescriptorToken token)
        {
            Session = session;
            Descriptor = token;
        }
    }
}
