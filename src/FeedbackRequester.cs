using UnityEngine;

/// <summary>
/// Feedback requester (no behaviour)
/// </summary>
public class FeedbackRequester : MonoBehaviour
{
}
