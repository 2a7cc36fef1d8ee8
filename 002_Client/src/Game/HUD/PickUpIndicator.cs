/*
 * Shows pickup notifications one at a time. Enqueue collects message parameters and merges entries
 * with the same item name. ShowEnqueuedItems turns them into a queue of deferred show actions.
 * Update invokes at most one action per frame, and only once timeBetweenMessages has passed since
 * the last message. Message objects come from a UnityObjectsStorage whose callbacks parent new
 * objects under this transform and deactivate pooled ones.
 */
using System;
using System.Collections.Generic;
using Client.Collections;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.HUD
{
    public class PickUpIndicator : MonoBehaviour
    {
        [SerializeField]
        private PickUpMessageObject messageObjPrefab;

        private UnityObjectsStorage<PickUpMessageObject> messagesStorage;

        [SerializeField]
        private float timeBetweenMessages = 0.47f;
        private float lastMessageTime;

        private Queue<Action> messageActionQueue = new Queue<Action>();
        private List<PickUpMessageObject.MessageParams> messagesToShow = new List<PickUpMessageObject.MessageParams>();

        public void Enqueue(int itemId, int count)
        {
            // Item ids outside the accepted range are ignored.
            if(itemId < 0 || itemId >= Settings.Instance.itemSettings.Items.Length - 1)
            {
                return;
            }

            // The name comes from the base item but the rarity from the item itself, so variants
            // of one base item merge into one message.
            int baseItemId = Settings.Instance.itemSettings.Items[itemId].baseItem;
            var item = Settings.Instance.itemSettings.GetItem(itemId);
            var baseItem = Settings.Instance.itemSettings.GetItem(baseItemId);
            var msgParams = new PickUpMessageObject.MessageParams { name = baseItem.name, rarity = item.rarity, quantity = count };
            Enqueue(msgParams);
        }

        public PickUpIndicator Enqueue(PickUpMessageObject.MessageParams msgParams)
        {
            for (int i = 0; i < messagesToShow.Count; i++)
            {
                var msgParam = messagesToShow[i];
                if (msgParam.name != msgParams.name)
                {
                    continue;
                }

                // Merging keeps the rarity with the larger underlying value and sums the
                // quantities: 2 Common plus 3 Rare of the same name become one message of 5 at
                // Rare.
                Rarity rarity = (Rarity)Mathf.Max((int)msgParams.rarity, (int)msgParam.rarity);
                int quantity = msgParams.quantity + msgParam.quantity;
                messagesToShow[i] = new PickUpMessageObject.MessageParams
                {
                    name = msgParams.name,
                    quantity = quantity,
                    rarity = rarity
                };
                // Returns this so calls can be chained.
                return this;
            }

            messagesToShow.Add(msgParams);

            return this;
        }

        public void ShowEnqueuedItems()
        {
            while (messagesToShow.Count != 0)
            {
                // Taken front to back so messages keep their order. Each iteration's copy is
                // captured by its own lambda.
                var msgParams = messagesToShow[0];
                messageActionQueue.Enqueue(() => ShowMessage(msgParams));
                messagesToShow.RemoveAt(0);
            }
        }

        void ShowMessage(PickUpMessageObject.MessageParams msgParams)
        {
            // Stamps the time that UpdateMessageQueue uses for throttling.
            lastMessageTime = Time.time;
            GetFreeMessageInstance().SetItem(msgParams).Show();
        }

        private void Awake()
        {
            InitMessagesStorage();
        }

        private void InitMessagesStorage()
        {
            messagesStorage = new UnityObjectsStorage<PickUpMessageObject>(messageObjPrefab);

            messagesStorage.OnActiveObjectAdded += (obj) =>
            {
                obj.transform.SetParent(transform, false);
                obj.gameObject.SetActive(true);
            };

            messagesStorage.OnPlacedIntoPool += (obj) =>
            {
                obj.gameObject.SetActive(false);
            };
        }

        private PickUpMessageObject GetFreeMessageInstance()
        {
            // Objects whose animation has finished are moved to the pool. i is stepped back after
            // each move so the same index is examined again.
            for (int i = 0; i < messagesStorage.Count; i++)
            {
                if (!messagesStorage[i].IsPlaying)
                {
                    messagesStorage.MoveObjToPool(i--);
                }
            }

            // Grows the active count by one and returns the last active object, which is the one
            // just activated.
            messagesStorage.SetActiveObjectsCount(messagesStorage.Count + 1);
            return messagesStorage[messagesStorage.Count - 1];
        }

        private void Update()
        {
            UpdateMessageQueue();
        }

        private void UpdateMessageQueue()
        {
            // Throttles output: with 0.47 s spacing, three queued messages appear about 0, 0.47
            // and 0.94 s after the first one is shown.
            if (Time.time - lastMessageTime < timeBetweenMessages)
            {
                return;
            }

            if (messageActionQueue.Count == 0)
            {
                return;
            }

            messageActionQueue.Dequeue().Invoke();
        }
    }
}
