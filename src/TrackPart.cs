/*
 * A single piece of track whose connection points come from the child transforms P_IN, P_OUT_F,
 * P_OUT_L and P_OUT_R, read once in Awake, so every prefab needs all four. The World properties
 * convert those points through the current transform on each read, so they follow any later move.
 */
using UnityEngine;

public class TrackPart : MonoBehaviour
{
	public float L;
	
	public bool allowDirectionChange = true;

	public int direction { get; set; }

	public Vector3 pInLocal { get; private set; }

	public Vector3 pOutFrontLocal { get; private set; }
	public Vector3 pOutLeftLocal { get; private set; }
	public Vector3 pOutRightLocal { get; private set; }

	public Vector3 pInWorld { get { return transform.localToWorldMatrix.MultiplyPoint(pInLocal); } }

	public Vector3 pOutFrontWorld { get { return transform.localToWorldMatrix.MultiplyPoint(pOutFrontLocal); } }
	public Vector3 pOutLeftWorld { get { return transform.localToWorldMatrix.MultiplyPoint(pOutLeftLocal); } }
	public Vector3 pOutRightWorld { get { return transform.localToWorldMatrix.MultiplyPoint(pOutRightLocal); } }

	void Awake()
	{
		var t = transform.FindChild("P_IN");
		pInLocal = t.transform.localPosition;

		t = transform.FindChild("P_OUT_F");
		pOutFrontLocal = t.transform.localPosition;

		t = transform.FindChild("P_OUT_L");
		pOutLeftLocal = t.transform.localPosition;

		t = transform.FindChild("P_OUT_R");
		pOutRightLocal = t.transform.localPosition;
	}

	void Update()
	{
	}
}
