// Stand-in for UnityEngine.Networking.DownloadHandler (Unity engine): holds the body a web request received.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        private volatile byte[] received;

        public string text => received == null ? null : Encoding.UTF8.GetString(received);

        internal void SetData(byte[] bytes) => received = bytes;

        public void Dispose() => received = null;
    }
}
