/*
 * Shows up to three filled stars for one hole, using the score saved in player preferences for the
 * selected map and that hole.
 */
using UnityEngine;
using UnityEngine.UI;

public class HoleElementInit : MonoBehaviour {

	public Sprite plnaHviezda;
	public Sprite prazdnaHviezda;


	private void OnEnable()
	{
		CheckActualMapElement();
	}


    public void CheckActualMapElement()
	{
		// The hole number is the parent's sibling index plus one, so index 2 on map 3 reads
		// "Level3_Hole3". A missing key reads 0, which leaves all stars empty.
		string keyForScore = "Level" + MapManager.singleton.currentlySelectedMap + "_Hole" + (transform.parent.GetSiblingIndex () + 1);
		
		int numberOfStars = PlayerPrefs.GetInt (keyForScore);
		
		for (int i = 0; i < 3; i++) {
			if(i < numberOfStars)
				transform.GetChild(i).GetComponent<Image>().sprite = plnaHviezda;
			else
				transform.GetChild(i).GetComponent<Image>().sprite = prazdnaHviezda;
		}
	}

	
}
