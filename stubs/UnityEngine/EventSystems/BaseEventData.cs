// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity engine): data of an event that the event
// system sends to a handler.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
