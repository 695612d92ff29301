/*
 * Copies the target's world position onto this object every frame, leaving rotation unchanged;
 * with no target it stays where it is.
 */
using UnityEngine;

namespace Fenvaria {

public class Follow : MonoBehaviour
{
    public Transform target;

    private void Start() {
    }

    private void Update() {
        if(target != null) {
            transform.position = target.transform.position;
        }
    }
}

}
