// Stand-in for GameSparks.Api.Responses.LogEventResponse (GameSparks SDK): the answer of an event
// script, in ScriptData.
namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSResponse
    {
    }
}
