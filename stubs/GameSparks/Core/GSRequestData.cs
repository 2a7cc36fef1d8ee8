// Stand-in for GameSparks.Core.GSRequestData (GameSparks SDK): the named values a request carries.
using System.Collections.Generic;

namespace GameSparks.Core
{
    public class GSRequestData : GSData
    {
        public GSRequestData(IDictionary<string, object> values) : base(values)
        {
        }
    }
}
