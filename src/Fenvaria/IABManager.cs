/*
 * Wraps OpenIAB billing in a state machine. Start enters an initialization state that configures
 * the store and waits for billing support, then enters an inventory query; when that query exits,
 * initialization hands over to a ready state through OnResume. Purchase and Consume go in as
 * triggers, and the ready state handles them by entering a purchase or consume state. Each state
 * subscribes to the OpenIABEventManager events it needs on enter and removes them on exit, and
 * results reach listeners through notify.
 */
using UnityEngine;
using System;
using OnePF;
using Fenvaria;

namespace Fenvaria {
	[RequireComponent(typeof(OpenIABEventManager))]
	public class IABManager : MonoBehaviour {
		/// <summary>
		/// Stays null until an inventory query succeeds; HasPurchase treats null as owning nothing.
		/// </summary>
		public Inventory inventory { get; private set; }
		public bool isAvailable { get; private set; }
		/// <summary>
		/// PurchaseSucceeded and ConsumeSucceeded carry the sku and the Purchase, the failure
		/// messages carry only the sku, and InventoryRefreshed carries no arguments.
		/// </summary>
		public event Action<Message, object[]> notify;
		[Header("Keys")] public string GooglePlayPublicKey;
		[Header("Sku list")] public string[] skuList;
		private ObjectStateMachine<IABManager> machine;

		public void Purchase(string sku) {
			// The sku travels as the trigger's first argument, which ReadyState casts back to
			// string.
			machine.Trigger("Purchase", sku);
		}

		public void Consume(string sku) {
			machine.Trigger("Consume", sku);
		}

		public bool HasPurchase(string sku) {
			if (inventory == null) {
				return false;
			}

			var purchase = inventory.GetPurchase(sku);
			if (purchase == null) {
				return false;
			}
			// Only a purchase state of 0 counts as owned; any other state reads as not owned.
			return purchase.PurchaseState == 0;
		}

		public bool CanPurchase(string sku) {
			if (HasPurchase(sku)) {
				return false;
			}
			// This is also true while the inventory is still unloaded.
			return true;
		}

		private void Notify(Message what, params object[] args) {
			if (notify != null) {
				notify(what, args);
			}
		}

		private void Awake() {
			// The machine is created in Awake so it exists before any Start, including other
			// components' Start methods that may send triggers.
			machine = new ObjectStateMachine<IABManager>(this);
		}

		private void Start() {
			machine.Enter(new InitializationState());
		}

		private void Update() {
		}

		private class InitializationState : ObjectState<IABManager> {
			public override void OnEnter(object[] args) {
				var options = new Options();
				// The inventory is not loaded during init, because QueryingInventoryState fetches
				// it as a separate step.
				options.checkInventory = false;
				options.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
				options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
				options.storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, instance.GooglePlayPublicKey);
				// Handlers are attached before init so a result raised during init is still
				// caught.
				OpenIABEventManager.billingSupportedEvent += HandleBillingSupportedEvent;
				OpenIABEventManager.billingNotSupportedEvent += HandleBillingNotSupportedEvent;
				OpenIAB.init(options);
			}

			public override void OnExit() {
				OpenIABEventManager.billingSupportedEvent -= HandleBillingSupportedEvent;
				OpenIABEventManager.billingNotSupportedEvent -= HandleBillingNotSupportedEvent;
			}

			private void HandleBillingSupportedEvent() {
				Log.print("[i] IABManager: billing supported");
				instance.isAvailable = true;
				Enter(new QueryingInventoryState());
			}

			private void HandleBillingNotSupportedEvent(string obj) {
				Log.print("[i] IABManager: billing not supported: " + obj);
				instance.isAvailable = false;
				// Leaving here on failure means ReadyState is never entered, so no trigger is
				// handled.
				Exit(false);
			}

			/// <summary>
			/// Only the previous state's type is checked, so a failed inventory query still reaches
			/// ReadyState, with inventory left null.
			/// </summary>
			public override void OnResume(ObjectState<IABManager> prevState, object retval) {
				if (prevState is QueryingInventoryState) {
					GoTo(new ReadyState());
				}
			}
		}

		private class QueryingInventoryState : ObjectState<IABManager> {
			public override void OnEnter(object[] args) {
				OpenIABEventManager.queryInventorySucceededEvent += HandleQueryInventorySucceededEvent;
				OpenIABEventManager.queryInventoryFailedEvent += HandleQueryInventoryFailedEvent;
				Log.print("[i] IABManager: querying inventory for sku(s)");
				// skuList must be non-null, or both the logging loop and the query fail.
				foreach (string sku in instance.skuList) {
					Log.print("    " + sku);
				}
				OpenIAB.queryInventory(instance.skuList);
			}

			public override void OnExit() {
				OpenIABEventManager.queryInventorySucceededEvent -= HandleQueryInventorySucceededEvent;
				OpenIABEventManager.queryInventoryFailedEvent -= HandleQueryInventoryFailedEvent;
			}

			private void HandleQueryInventorySucceededEvent(Inventory inventory) {
				Log.print("[i] IABManager: query inventory succeeded");
				instance.inventory = inventory;
				Log.print("[i] Follows inventory.ToString() output");
				Log.print(instance.inventory.ToString());
				instance.Notify(Message.InventoryRefreshed);
				// Exit(true) returns control to InitializationState.OnResume.
				Exit(true);
			}

			private void HandleQueryInventoryFailedEvent(string obj) {
				Log.print("[!] IABManager: query inventory failed: " + obj);
				Exit(false);
			}
		}

		private class ReadyState : ObjectState<IABManager> {
			public override void OnEnter(object[] args) {
				Log.print("[i] IABManager: entering ready state");
			}

			public override bool OnTrigger(string trigger, params object[] args) {
				if (trigger == "Purchase") {
					// args[0] must be the sku string that Purchase passed.
					var sku = (string)args[0];
					Enter(new PurchaseState(sku));
					return true;
				}
				else if (trigger == "Consume") {
					var sku = (string)args[0];
					Enter(new ConsumeState(sku));
					return true;
				}
				return false;
			}
		}

		private class PurchaseState : ObjectState<IABManager> {
			public readonly string sku;

			public PurchaseState(string sku) {
				this.sku = sku;
			}

			public override void OnEnter(object[] args) {
				OpenIABEventManager.purchaseSucceededEvent += HandlePurchaseSucceededEvent;
				OpenIABEventManager.purchaseFailedEvent += HandlePurchaseFailedEvent;
				OpenIAB.purchaseProduct(sku, String.Empty);
			}

			public override void OnExit() {
				OpenIABEventManager.purchaseSucceededEvent -= HandlePurchaseSucceededEvent;
				OpenIABEventManager.purchaseFailedEvent -= HandlePurchaseFailedEvent;
			}

			private void HandlePurchaseSucceededEvent(Purchase purchase) {
				// Listeners are notified before Exit, while this state's sku is still in hand.
				instance.Notify(Message.PurchaseSucceeded, sku, purchase);
				Exit(true);
			}

			private void HandlePurchaseFailedEvent(int arg1, string arg2) {
				instance.Notify(Message.PurchaseFailed, sku);
				Exit(false);
			}
		}

		private class ConsumeState : ObjectState<IABManager> {
			public readonly string sku;

			public ConsumeState(string sku) {
				this.sku = sku;
			}

			public override void OnEnter(object[] args) {
				OpenIABEventManager.consumePurchaseSucceededEvent += HandleConsumePurchaseSucceededEvent;
				OpenIABEventManager.consumePurchaseFailedEvent += HandleConsumePurchaseFailedEvent;
				// This needs a loaded inventory. When the sku has no purchase in it, no consume
				// request is sent.
				var purchase = instance.inventory.GetPurchase(sku);
				if (purchase != null) {
					OpenIAB.consumeProduct(purchase);
				}
			}

			public override void OnExit() {
				OpenIABEventManager.consumePurchaseSucceededEvent -= HandleConsumePurchaseSucceededEvent;
				OpenIABEventManager.consumePurchaseFailedEvent -= HandleConsumePurchaseFailedEvent;
			}

			private void HandleConsumePurchaseSucceededEvent(Purchase purchase) {
				instance.Notify(Message.ConsumeSucceeded, sku, purchase);
				Exit(true);
			}

			private void HandleConsumePurchaseFailedEvent(string obj) {
				instance.Notify(Message.ConsumeFailed, sku);
				Exit(false);
			}
		}

		public enum Message {
			InventoryRefreshed,
			PurchaseSucceeded,
			PurchaseFailed,
			ConsumeSucceeded,
			ConsumeFailed,
		}
	}
}
