/*
 * Scrolls the assigned material's main texture offset each frame at rateU and rateV units per
 * second, keeping running totals near the zero-to-one range.
 */
using UnityEngine;

public class ScrollTexture : MonoBehaviour
{
	public float rateU;

	public float rateV;

	public Material mat;

	private float scrollU;

	private float scrollV;

	private void Update()
	{
		this.scrollU += this.rateU * Time.deltaTime;
		this.scrollV += this.rateV * Time.deltaTime;
		// Wrapping by one keeps the totals bounded over long runs.
		if (this.scrollU < 0f)
		{
			this.scrollU += 1f;
		}
		else if (this.scrollU > 1f)
		{
			this.scrollU -= 1f;
		}
		if (this.scrollV < 0f)
		{
			this.scrollV += 1f;
		}
		else if (this.scrollV > 1f)
		{
			this.scrollV -= 1f;
		}
		this.mat.SetTextureOffset("_MainTex", new Vector2(this.scrollU, this.scrollV));
	}
}
