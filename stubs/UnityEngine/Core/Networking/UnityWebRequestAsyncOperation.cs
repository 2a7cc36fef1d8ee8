// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (Unity engine): the running send of a
// UnityWebRequest; isDone once the HTTP exchange has finished.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public bool isDone => webRequest.isDone;
    }
}
