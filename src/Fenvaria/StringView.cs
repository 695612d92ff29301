using UnityEngine;
using UnityEngine.UI;

using System;

namespace Fenvaria {
	// we probably need a class that takes care of centering, It seems that the icons are slightly off center
	public class StringView : MonoBehaviour {
		[Header("Store & Key")]
		public Store store;
		public string key;
		
		[Header("Process")]
		public bool translate;
		public bool format;
		
		[Header("Target Label")]
		public Text label;
		public string formatString = "{0}";
		
		void Start() {
			store.changed += HandleChanged;
			Refresh();
		}
		
		void OnDestroy() {
			store.changed -= HandleChanged;
		}
		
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
			// Reads as object so any stored type can be shown through ToString; a missing key
			// shows as empty text.
			string text = store.Get<object>(key, null)?.ToString() ?? string.Empty;
			if(translate) {
				text = Tr.anslate(text);
			}
			if(format) {
				// The value goes in as {0}; e.g. formatString "Score: {0}" with 12 gives "Score:
				// 12".
				text = String.Format(formatString, text);
			}
			label.text = text;
		}
	}
}
