// Stand-in for the GameSparks SDK's response base: Errors is null when the request succeeded.
using GameSparks.Core;

namespace GameSparks.Api
{
    public class GSResponse
    {
        public GSData Errors { get; set; }

        public bool HasErrors => Errors != null;

        public GSData ScriptData { get; set; }
    }
}
