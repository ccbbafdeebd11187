using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the objects faded out in front of the player's camera; a new level resets and forgets them.
/// </summary>
public class ZneviditelnenieObjektov : MonoBehaviour
{
    public List<FadedObjekt> fadedObjekty = new List<FadedObjekt>();

    public void ResetniPolePriNacitaniLevelu()
    {
        foreach (var objekt in fadedObjekty)
        {
            objekt.ResetnutieShaderu();
        }
        fadedObjekty.Clear();
    }
}
