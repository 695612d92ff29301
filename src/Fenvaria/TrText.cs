using UnityEngine;
using UnityEngine.UI;


namespace Fenvaria {
	// TrText maps the translated result to the text component so we don't have to inject the script method calls
	// upon scene initialization. It also provides the benefit of not having to specify an additional object
	public class TrText : MonoBehaviour {
		public Text targetText;
		
		public string tr;
		
		/// <summary>
		/// Falling back to a Text on the same object lets the field stay empty in the inspector.
		/// </summary>
		void Awake() {
			if(targetText == null) {
				targetText = GetComponent<Text>();
				if(targetText==null) {
					Debug.LogError("[!] No explicit or implicit target Text component!");
					return;
				}
			}
		}
		
		void Start() {
			if(targetText != null) {
				// Translated once in Start, so a later SetTargetLocale or reload doesn't update
				// this text.
				targetText.text = Tr.anslate(tr);
			}
		}
	}
}
