/*
 * Static holder for the local player object, read elsewhere to reach its ControlsRef.
 */
using UnityEngine;

public class PlayerReferences  {

	public static GameObject localPlayer;
}
