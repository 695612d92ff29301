using UnityEngine;

using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenvaria {
	// I want one view object class that can show any SomeDataObject by mapping field names, that way I can
	// include partially defined data

	// splitting value and display concerns seems to be the right approach

	// we probably need a class that takes care of centering, It seems that the icons are slightly off center
	public class StringToInputFieldView : MonoBehaviour {
		[Header("Store & Key")]
		public Store store;
		public string key;
		[Header("Input field")]
		public InputField inputField;
		
		UnityAction<string> onValueChangeListener;
		
		void Start() {
			store.changed += HandleChanged;
			Refresh();
		}
		
		/// <summary>
		/// Registered in Awake, but Refresh only runs from Start and OnEnable, so edits made before
		/// Start go straight to the store.
		/// </summary>
		void Awake() {
			onValueChangeListener = OnInputFieldValueChange;
			inputField.onValueChange.AddListener(onValueChangeListener);
		}
		
		bool _refreshing;
		
		void OnInputFieldValueChange(string newValue) {
			// Stops the text assignment in Refresh from echoing back as a Set and a second changed
			// event.
			if(_refreshing) {
				return;
			}
			
			// A missing key reads as empty, so typing into an empty field with an absent key only
			// stores something once the text is non-empty.
			string oldValue = store.Get(key, string.Empty);
			if(newValue != oldValue) {
				store.Set<string>(key, newValue);
			}
		}
		
		void OnDestroy() {
			store.changed -= HandleChanged;
			if(inputField != null) {
				inputField.onValueChange.RemoveListener(onValueChangeListener);
			}
		}
		
		/// <summary>
		/// OnEnable runs before Start on first enable, so the first Refresh and its store access
		/// happen here.
		/// </summary>
		void OnEnable() {
			Refresh();
		}
		
		void HandleChanged(string key) {
			if(key != this.key) {
				return;
			}
			Refresh();
		}
		
		void Refresh() {
			string newValue = store.Get(key, string.Empty);
			
			if(inputField.text != newValue) {
				_refreshing = true;
				inputField.text = newValue;
				_refreshing = false;
			}
		}
	}
}
