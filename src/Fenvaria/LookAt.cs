/*
 * Turns this object every frame so its forward axis points at the target, if one is set.
 */
using UnityEngine;

namespace Fenvaria {

public class LookAt : MonoBehaviour
{
    public Transform target;

    private void Start() {
    }

    private void Update() {
        if(target != null) {
            transform.LookAt(target.transform);
        }
    }
}

}
