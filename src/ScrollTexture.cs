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
		// Wraps each offset back into the 0 to 1 range by one step per frame; a rate above one
		// unit per frame leaves it outside until later frames catch up.
		bool flag = this.scrollU < 0f;
		if (flag)
		{
			this.scrollU += 1f;
		}
		else
		{
			bool flag2 = this.scrollU > 1f;
			if (flag2)
			{
				this.scrollU -= 1f;
			}
		}
		bool flag3 = this.scrollV < 0f;
		if (flag3)
		{
			this.scrollV += 1f;
		}
		else
		{
			bool flag4 = this.scrollV > 1f;
			if (flag4)
			{
				this.scrollV -= 1f;
			}
		}
		this.mat.SetTextureOffset("_MainTex", new Vector2(this.scrollU, this.scrollV));
	}
}
