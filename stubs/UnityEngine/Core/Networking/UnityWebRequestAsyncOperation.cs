// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (Unity engine): the running send of a
// UnityWebRequest; isDone once the HTTP exchange has finished (a coroutine may yield it).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public override bool isDone => webRequest.isDone;
    }
}
