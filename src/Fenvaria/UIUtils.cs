using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenvaria
{
#if UNITY_EDITOR
	using UnityEditor;
#endif

	public static class UIUtils
	{
		public static T InstantiateUi<T>(GameObject g) where T : Component
		{
			var go = GameObject.Instantiate(g);
			var comp = go.GetComponent<T>();
			if(comp == null)
			{
				GameObject.Destroy(go);
				return null;
			}
			go.transform.SetParent(g.transform.parent);
			go.transform.localScale = g.transform.localScale;
			go.transform.rotation = g.transform.rotation;
			go.transform.position = g.transform.position;
			
			go.SetActive(true);
			return comp;
		}
		
		public static Canvas CanvasOf(GameObject g)
		{
			if(g == null)
				return null;

			var canvas = g.GetComponent<Canvas>();
			if(canvas != null)
				return canvas;
			return CanvasOf(g.transform.parent != null ? g.transform.parent.gameObject : null);
		}
	}

	public class Vector3PID
	{
		public float pFactor, iFactor, dFactor;

		private Vector3 integral;
		private Vector3 lastError;

		public Vector3PID(float pFactor, float iFactor, float dFactor)
		{
			this.pFactor = pFactor;
			this.iFactor = iFactor;
			this.dFactor = dFactor;
		}

		public Vector3 Update(Vector3 currentError, float timeFrame)
		{
			integral += currentError * timeFrame;
			var deriv = (currentError - lastError) / timeFrame;
			lastError = currentError;
			return currentError * pFactor + integral * iFactor + deriv * dFactor;
		}
	}
}
