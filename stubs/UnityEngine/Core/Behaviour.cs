// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled and disabled.
// Keeps the engine's message state: Awake once when its object is first active, OnEnable/OnDisable as
// enabled or the object's active state changes, Start before the first Update, OnDestroy when destroyed.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool enabledFlag = true;
        internal bool awoken;
        internal bool onEnableSent;
        internal bool started;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (isDestroyed || !awoken || !gameObject.activeInHierarchy) return;
                if (value) SendEnable();
                else SendDisable();
            }
        }

        public bool isActiveAndEnabled => !isDestroyed && enabledFlag && gameObject.activeInHierarchy;

        internal void WakeAndEnable()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.SendMessage(this, "Awake");
            }
            if (!isDestroyed && enabledFlag && Owner != null && Owner.activeInHierarchy)
                SendEnable();
        }

        internal void SendEnable()
        {
            if (onEnableSent) return;
            onEnableSent = true;
            EngineLoop.SendMessage(this, "OnEnable");
        }

        internal void SendDisable()
        {
            if (!onEnableSent) return;
            onEnableSent = false;
            EngineLoop.SendMessage(this, "OnDisable");
        }

        internal void SendDestroyMessage()
        {
            if (!awoken) return;
            awoken = false;
            EngineLoop.SendMessage(this, "OnDestroy");
        }
    }
}
