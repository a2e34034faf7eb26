/*
 * A Unity UI button that drops its Cap image to local y 10 while pressed and returns it to y Depth
 * on release or when the pointer leaves. SetColor tints the cap and derives a darker, bluer base
 * color from the same input.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EffectButton : Button
{
	[SerializeField] protected Image Base;
	[SerializeField] protected Image Cap;
	[SerializeField] private float Depth = 50f;
	Vector3 CapDefaultPos;
	Vector3 CapDownedPos;
	protected override void Start()
	{
		base.Start();
		// Both positions are set in Start from the serialized Depth; until Start runs they are
		// zero vectors.
		CapDefaultPos = new Vector3(0, Depth, 0);
		CapDownedPos = new Vector3(0, 10, 0);
	}
	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		Cap.transform.localPosition = CapDownedPos;
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		Cap.transform.localPosition = CapDefaultPos;
	}
	public override void OnPointerExit(PointerEventData eventData)
	{
		base.OnPointerExit(eventData);
		Cap.transform.localPosition = CapDefaultPos;
	}

	public void SetColor(Color color)
	{
		this.Cap.color = color;
		// Alpha shifts too: white (1,1,1,1) minus 0.2 per channel, plus 0.13 in blue and alpha,
		// gives (0.8,0.8,0.93,0.93).
		this.Base.color = color - Color.white * 0.2f + Color.blue * 0.13f;
	}

}
