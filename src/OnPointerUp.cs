/*
 * Turns a sprite into a clickable button: it tints the SpriteRenderer on hover, shows a disabled
 * colour when not interactable, and fires a UnityEvent when PointerUp is called. Initialize
 * records the renderer's starting colour once as the default. SetInteractable can run before Start
 * because it initializes on demand.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnPointerUp : MonoBehaviour
{
	public Color mouseOverColor;
	public Color disabledColor;

	[Space()]
	public UnityEvent onPointerUp;
	private Color defaultColor;
	private SpriteRenderer spriteRenderer;
	private bool interactable;
	private bool wasInitialized = false;

	private void Start()
	{
		// If SetInteractable already ran, Start returns here so the state chosen there is not
		// reset to interactable.
		if (wasInitialized) return;
		Initialize();
		SetInteractable(true);
	}

	private void Initialize()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		if (wasInitialized)
			return;
		wasInitialized = true;
		// Recorded only on the first call, so a tint applied later is never taken as the default.
		defaultColor = spriteRenderer.color;
	}

	public void SetInteractable(bool interactable)
	{
		if (spriteRenderer == null)
		{
			Initialize();
		}

		this.interactable = interactable;
		if (!interactable)
		{
			spriteRenderer.color = disabledColor;
		}
		else
		{
			spriteRenderer.color = defaultColor;
		}
	}

	/// <summary>
	/// this method is called by PopupButtonsControll script after pointer up event
	/// </summary>
	public void PointerUp()
	{
		if (!interactable)
		{
			// While disabled, a pointer-up hides the parent object instead of invoking the event.
			transform.parent.gameObject.SetActive(false);
			return;
		}

		Debug.Log("UP " + gameObject.name);
		if (onPointerUp != null)
		{
			onPointerUp.Invoke();
		}
	}

	void OnMouseEnter()
	{
		if (!interactable)
			return;

		spriteRenderer.color = mouseOverColor;
	}

	void OnMouseExit()
	{
		if (!interactable)
			return;
		spriteRenderer.color = defaultColor;
	}

}
