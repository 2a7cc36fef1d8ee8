// Stand-in for GameSparks.Api.Requests.LogEventRequest (GameSparks SDK): runs the backend's script
// for an event key. The in-process backend has no scripts (they hold the game's rules), so every
// event is answered with the error eventKey NOT_FOUND, unless a test's own call
// (GS.SetScriptDataForTest) gave the next answer its script data.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class LogEventRequest : GSRequest<LogEventResponse>
    {
        public LogEventRequest SetEventKey(string value)
        {
            return this;
        }

        public LogEventRequest SetEventAttribute(string name, string value)
        {
            return this;
        }

        public LogEventRequest SetEventAttribute(string name, long value)
        {
            return this;
        }

        protected override LogEventResponse Answer()
        {
            var scriptData = GameSparksServer.NextAnswerScriptData;
            GameSparksServer.NextAnswerScriptData = null;
            if (scriptData != null)
                return new LogEventResponse { ScriptData = scriptData };
            return Failure("eventKey", "NOT_FOUND");
        }
    }
}
