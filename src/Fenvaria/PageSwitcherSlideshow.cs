/*
 * Cycles a sibling PageSwitcher through its pages on a fixed timer while this component is
 * enabled. Each enable restarts from page 0 and waits a full interval before the first switch. For
 * example, with pageCount 3 it shows pages 1, 2, 0, 1, and so on.
 */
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
			_pageSwitcher = GetComponent<PageSwitcher>();
		}

		private void OnEnable()
		{
			// The first switch comes one interval after enabling, because page 0 is assumed to be
			// on screen already.
			_nextSlideTime = Time.time + interval;
			_currentPageIndex = 0;
		}

		private void Update()
		{
			if (Time.time > _nextSlideTime) {
				_currentPageIndex++;
				// Wrapping here keeps the index in 0..pageCount-1.
				if (_currentPageIndex >= _pageSwitcher.pageCount) {
					_currentPageIndex = 0;
				}
				_pageSwitcher.Show(_currentPageIndex, true, null);
				_nextSlideTime = Time.time + interval;
			}
		}
	}
}
