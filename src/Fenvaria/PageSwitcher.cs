using UnityEngine;
using System;

namespace Fenvaria {
	/// <summary>
	/// Shows one of its direct children (the pages) at a time; an animated show keeps
	/// isTransitioning true for transitionDuration seconds, then calls done.
	/// </summary>
	public class PageSwitcher : MonoBehaviour {
		public float transitionDuration = 0.25f;
		public bool isTransitioning { get; private set; }
		private float _endTime;
		private Action _done;

		public int pageCount { get {
				return transform.childCount;
			} }

		public void Show(int index, bool animate, Action done) {
			Show((RectTransform)transform.GetChild(index), animate, done);
		}

		/// <summary>
		/// A show during a transition replaces it; the pending done is dropped.
		/// </summary>
		public void Show(RectTransform page, bool animate, Action done) {
			for (int i = 0; i < transform.childCount; i++) {
				var child = transform.GetChild(i);
				child.gameObject.SetActive(child == page);
			}
			isTransitioning = animate;
			if (animate) {
				_endTime = Time.time + transitionDuration;
				_done = done;
			}
			else if (done != null) {
				done();
			}
		}

		private void Update() {
			if (isTransitioning && Time.time >= _endTime) {
				isTransitioning = false;
				var done = _done;
				_done = null;
				if (done != null) {
					done();
				}
			}
		}
	}
}
