/*
 * Stores the tilt, in degrees, of the lowest contact with an object tagged "Draha"; GetAngle
 * returns the last stored value.
 */
using UnityEngine;

public class AngleCalculator : MonoBehaviour {

	private float angle;

	void OnCollisionStay(Collision col)
	{
        if (col.gameObject.tag != "Draha")
        {
            return;
        }
        ContactPoint kontakt = col.contacts[0];
        for (int i = 1; i < col.contacts.Length; i++)
        {
            Vector3 pos = col.contacts[i].point;
            if (pos.y < kontakt.point.y)
            {
                kontakt = col.contacts[i];
            }
        }

        // Radians are rounded to two decimals before the degree conversion: normal.y 1 gives 0,
        // and normal.y 0.5 gives 1.05 rad, about 60.16°.
        this.angle = (float)System.Math.Round(Mathf.Acos(Mathf.Clamp(kontakt.normal.y, -1, 1)) * 100.0F) / 100 * Mathf.Rad2Deg;
		
	}

	public float GetAngle()
	{
		return this.angle;
	}


}
