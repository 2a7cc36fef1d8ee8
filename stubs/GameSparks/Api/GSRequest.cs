// Stand-in for the GameSparks SDK's request base: Send answers at once from the in-process backend;
// while the backend is not available every request fails with a timeout error.
using System;
using GameSparks.Core;

namespace GameSparks.Api
{
    public abstract class GSRequest<TResponse> where TResponse : GSResponse, new()
    {
        public void Send(Action<TResponse> callback)
        {
            TResponse response;
            if (!GS.Available)
                response = new TResponse { Errors = GameSparksServer.Error("error", "timeout") };
            else if (NeedsSignIn && !GS.Authenticated)
                response = new TResponse { Errors = GameSparksServer.Error("authentication", "NOTAUTHORIZED") };
            else
                response = Answer();
            callback?.Invoke(response);
            Answered(response);
        }

        /// <summary>False for the sign-in requests themselves.</summary>
        protected virtual bool NeedsSignIn => true;

        protected abstract TResponse Answer();

        /// <summary>Runs after the callback, for messages that the backend sends after its answer.</summary>
        protected virtual void Answered(TResponse response)
        {
        }

        protected static TResponse Failure(string field, string code)
        {
            return new TResponse { Errors = GameSparksServer.Error(field, code) };
        }
    }
}
