/*
 * Stores the slope in degrees under this body while it touches objects tagged Draha, and GetAngle
 * returns the last value stored.
 */
using UnityEngine;



public class AngleCalculator : MonoBehaviour {

    float angle;

	void OnCollisionStay (Collision col)
    {

        if (col.gameObject.tag != "Draha") return;

        var pt = col.contacts[0];
        for (var i = 1; i < col.contacts.Length; i++) { //ziskaj kontaktny bod, ktory je najnizsie
            if (col.contacts[i].point.y < pt.point.y)
                pt = col.contacts[i];
        }

        // The y of the contact normal is the cosine of the slope, and the result is rounded in
        // radians before converting; for example, y 0.866 gives acos 0.5236, rounded to 0.52,
        // about 29.8 degrees.
        angle = Mathf.Round(Mathf.Acos(Mathf.Clamp(pt.normal.y, -1f, 1f)) * 100f)/100f * Mathf.Rad2Deg; //ziskaj uhol

    }

    public float GetAngle()
    {
        return angle;
    }

}
