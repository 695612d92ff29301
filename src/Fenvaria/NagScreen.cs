/*
 * Modal screen whose close and action buttons unlock after separate delays each time it is
 * activated. Either button reports through closed before the screen deactivates itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {

public class NagScreen : MonoBehaviour
{
    [Header("Close button")]
    [Range(0f, 30f)]
    public float closeButtonTimeout;
    public Button closeButton;

    [Header("Action button")]
    [Range(0f, 30f)]
    public float actionButtonTimeout;
    public Button actionButton;

    public Text countdownText;

    public Action<bool> closed;

    private void OnEnable() {
        closeButton.interactable = false;
        actionButton.interactable = false;
        // Invoke finds these methods by name, so renaming them stops the buttons from unlocking.
        Invoke("EnableCloseButton", closeButtonTimeout);
        Invoke("EnableActionButton", actionButtonTimeout);
    }

    private void EnableActionButton() {
        actionButton.interactable = true;
    }

    private void EnableCloseButton() {
        closeButton.interactable = true;
    }

    public void ButtonClicked(bool ok) {
        if(closed != null) {
            // The callback runs while the screen is still active; true and false come from the
            // button wiring.
            closed(ok);
        }
        gameObject.SetActive(false);
    }
}

}
