using UnityEngine;

namespace Fenvaria
{
	[RequireComponent(typeof(PageSwitcher))]
	public class PageSwitcherSlideshow : MonoBehaviour
	{
		public float interval = 1f;

		private float _nextSlideTime;

		private PageSwitcher _pageSwitcher;

		private int _currentPageIndex;

		private void Start()
		{
			this._pageSwitcher = base.GetComponent<PageSwitcher>();
		}

		private void OnEnable()
		{
			this._nextSlideTime = Time.time + this.interval;
			this._currentPageIndex = 0;
		}

		/// <summary>
		/// Pages advance in order and wrap to 0; OnEnable restarts from page 0 each time the object
		/// is re-enabled.
		/// </summary>
		private void Update()
		{
			if (Time.time > this._nextSlideTime) {
				this._currentPageIndex++;
				if (this._currentPageIndex >= this._pageSwitcher.pageCount) {
					this._currentPageIndex = 0;
				}
				this._pageSwitcher.Show(this._currentPageIndex, true, null);
				this._nextSlideTime = Time.time + this.interval;
			}
		}
	}
}
