/*
 * Fills one leaderboard row with position, name and rating, and marks the player's own row in blue
 * at a taller height.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatisticsPlayerEntry : MonoBehaviour
{
	public Text positionText;
	public Text nameText;
	public Text eloText;

	public void Initialize(int position, string name, int elo, bool isLocalPlayer)
	{
		positionText.text = position.ToString ();
		nameText.text = name;
		eloText.text = elo.ToString ();

		if (isLocalPlayer)
		{
			Color32 localPlayerColor = new Color32 (0, 160, 255, 255);

			positionText.color = localPlayerColor;
			nameText.color = localPlayerColor;
			eloText.color = localPlayerColor;
			// Requires a LayoutElement on the same object; the 40 height makes the player's own
			// row stand out.
			GetComponent<LayoutElement>().preferredHeight = 40f;
		}
	}
}
