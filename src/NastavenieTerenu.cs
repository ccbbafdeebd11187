/*
 * Sets the active terrain's detail object draw distance to vzdialenost at start, and applies it
 * again in the editor when zmenVzdialenost is ticked.
 */
using UnityEngine;

public class NastavenieTerenu : MonoBehaviour {

    public bool zmenVzdialenost;

    public float vzdialenost = 5000f;
	
    //Toto urcuje v akej vzdialenosti od kamery sa vykresluju detaily (kamene, malinke rastlinky atd.). Od nejakej vzdialenosti sa kvoli optimalizacii nevykreslia.
	public void Start ()
    {
        ZmenVzdialenost();
	}

    public void ZmenVzdialenost()
    {
        Terrain t = Terrain.activeTerrain;
        t.detailObjectDistance = vzdialenost;
    }

    public void OnDrawGizmos()
    {
        if(zmenVzdialenost)
        {
            // OnDrawGizmos also runs in the editor, so the flag works as a one-shot button and is
            // cleared before the distance is applied.
            zmenVzdialenost = false;
            ZmenVzdialenost();
        }
    }
}
