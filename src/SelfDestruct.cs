/*
 * Destroys its game object once more than lifetime seconds of game time have passed since Start.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    private float _destroyTime;

    public float lifetime = 1f;

    private void Start() {
        // Time.time is scaled game time, so a timeScale of 0 also pauses the countdown.
        _destroyTime = Time.time + lifetime;
    }

    private void Update() {
        if(Time.time > _destroyTime) {
            Destroy(gameObject);
        }
    }
}
