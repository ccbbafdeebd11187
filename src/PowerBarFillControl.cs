/*
 * Static helpers for a power bar. Initialize must run first: it builds the bar's four corners,
 * treating anchoredPosition as the rectangle's centre. ContainsPos tests whether a point lies
 * strictly inside those corners. GetFillAmmount turns the mouse x position into a fraction of the
 * bar's width.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerBarFillControl : MonoBehaviour {

    private static RectTransform rectTrans;
	public static Vector2[] corners;
    
    public static void Initialize(Image powerBar)
    {
        rectTrans = powerBar.GetComponent<RectTransform>();
        corners = new Vector2[4];
		float width = rectTrans.rect.width;
		float height = rectTrans.rect.height;
		float x = rectTrans.anchoredPosition.x;
		float y = rectTrans.anchoredPosition.y;
		// Corner order: 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right.
		corners[0].x = x - width / 2;
		corners[0].y = y - height / 2;
		corners[1].x = x - width / 2;
		corners[1].y = y + height / 2;
		corners[2].x = x + width / 2;
		corners[2].y = y + height / 2;
		corners[3].x = x + width / 2;
		corners[3].y = y - height / 2;
    }

	public static bool ContainsPos(Vector2 pos)
	{
		if(pos.x > corners[0].x && pos.x < corners[2].x && pos.y > corners[0].y && pos.y < corners[2].y)
		{
			return true;
		}

		return false;
	}

	public static float GetFillAmmount()
	{
		Vector2 mousePosition = Input.mousePosition;
		float xRight = mousePosition.x - corners[0].x;
		// For example, a left edge of 100, a width of 400 and mouse x 300 give 0.5. Values are
		// floored at 0.01 but not capped, so a mouse past the right edge gives more than 1.
		float ammount = xRight / rectTrans.rect.width;
		if (ammount < 0.01f)
		{
			ammount = 0.01f;
		}
		return ammount;
	}

}
