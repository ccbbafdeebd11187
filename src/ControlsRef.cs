/*
 * Holds a reference to a controls object for other components to read.
 */
using UnityEngine;

public class ControlsRef : MonoBehaviour
{
    public GameObject controls;
}
