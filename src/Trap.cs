/*
 * Empty MonoBehaviour with no members, adding no behavior of its own.
 */
using UnityEngine;

public class Trap : MonoBehaviour
{

}
