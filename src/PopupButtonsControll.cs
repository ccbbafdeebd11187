using UnityEngine;

public class PopupButtonsControll : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (Input.GetMouseButtonUp(0))
		{
			RaycastHit2D hit = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(Input.mousePosition));
			if (hit.collider != null && hit.collider.tag == "SpriteButton")
			{
				hit.collider.gameObject.GetComponent<OnPointerUp>().PointerUp();
			}

		}

	}

}
