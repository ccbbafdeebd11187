/*
 * Sets the active terrain's heightmapPixelError to pError at start, and in the editor whenever
 * gizmos draw while zmenPixelError is false.
 */
using UnityEngine;

public class TerrainPixelErrorIncreaser : MonoBehaviour
{
    public bool zmenPixelError;
    public float pError = 200;

    public void Start()
    {
        ZmenVzdialenost();
    }
    public void ZmenVzdialenost()
    {
        Terrain.activeTerrain.heightmapPixelError = pError;
    }

    public void OnDrawGizmos()
    {
        if (!zmenPixelError)
        {
            zmenPixelError = false;
            ZmenVzdialenost();
        }
        
    }


}
