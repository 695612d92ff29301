/*
 * Holds decal settings: a normal flip flag, an angle within ±180 degrees and a depth offset. Its
 * own update methods do nothing.
 */
using UnityEngine;

namespace Fenvaria {

public class DecalObject : MonoBehaviour
{
    public bool flipNormal;

    [Range(-180f, 180f)]
    public float angle;

    public float zOffset = 0.025f;

    private void Start() {
    }

    private void Update() {
    }
}

}
