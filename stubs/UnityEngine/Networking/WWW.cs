// Stand-in for the engine (UnityEngine.WWW): fetches a URL (file:// from disk, http(s) through System.Net) on a worker
// thread; an audio clip from it is a blank one-second placeholder named after the file, as Resources gives, since
// sounds are not decoded.
using System;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool m_Done;
        byte[] m_Bytes;

        public WWW(string url)
        {
            this.url = url;
            ThreadPool.QueueUserWorkItem(_ => Fetch());
        }

        void Fetch()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                    m_Bytes = System.IO.File.ReadAllBytes(uri.LocalPath);
                else
                    using (var client = new WebClient())
                        m_Bytes = client.DownloadData(uri);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            m_Done = true;
        }

        public string url { get; }
        public string error { get; private set; }
        public bool isDone => m_Done;
        public byte[] bytes => m_Done ? m_Bytes : null;
        public override bool keepWaiting => !m_Done;

        public AudioClip audioClip
        {
            get
            {
                if (!m_Done || m_Bytes == null)
                    return null;
                return AudioClip.Create(System.IO.Path.GetFileNameWithoutExtension(new Uri(url).LocalPath), 44100, 2, 44100, false);
            }
        }

        public void Dispose() { m_Bytes = null; }
    }
}
