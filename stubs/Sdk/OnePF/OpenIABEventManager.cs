// Stand-in for the OpenIAB billing plug-in: raises the store's queued answers on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
    public class OpenIABEventManager : MonoBehaviour
    {
#pragma warning disable CS0067 // the store here is always supported and its inventory query never fails
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;
#pragma warning restore CS0067

        // Answers in call order, each with the frame it was queued in.
        internal static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

        static void Answer(Action raise)
        {
            queue.Add(new KeyValuePair<int, Action>(Time.frameCount, raise));
        }

        internal static void AnswerSupported() { Answer(() => billingSupportedEvent?.Invoke()); }
        internal static void AnswerInventory(Inventory inventory) { Answer(() => queryInventorySucceededEvent?.Invoke(inventory)); }
        internal static void AnswerPurchased(Purchase purchase) { Answer(() => purchaseSucceededEvent?.Invoke(purchase)); }
        internal static void AnswerPurchaseFailed(int code, string message) { Answer(() => purchaseFailedEvent?.Invoke(code, message)); }
        internal static void AnswerConsumed(Purchase purchase) { Answer(() => consumePurchaseSucceededEvent?.Invoke(purchase)); }
        internal static void AnswerConsumeFailed(string message) { Answer(() => consumePurchaseFailedEvent?.Invoke(message)); }

        private void Update()
        {
            // Unlike the plug-in, where answers come back from the store, an answer here is raised
            // only by this component's Update on a frame after the call that queued it.
            while (queue.Count > 0 && queue[0].Key != Time.frameCount)
            {
                Action raise = queue[0].Value;
                queue.RemoveAt(0);
                raise();
            }
        }
    }
}
