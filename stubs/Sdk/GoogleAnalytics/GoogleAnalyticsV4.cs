// Stand-in for the Google Analytics plug-in: prints each event hit.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public void LogEvent(string category, string action, string label, long value)
    {
        Debug.Log("[analytics] event " + category + " / " + action + " / " + label + " / " + value);
    }
}
