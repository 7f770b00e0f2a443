using UnityEngine;

/// <summary>
/// Steps a material's texture offset through an xSegments by ySegments grid of frames, one frame
/// every interval seconds, left to right, then the next row.
/// </summary>
public class CycleUv : MonoBehaviour
{
	public int xSegments;

	public int ySegments;

	public float interval;

	private int u;

	private int v;

	private float time;

	private float xDivision;

	private float yDivision;

	private Material mat;

	private void Start()
	{
		this.mat = base.GetComponent<Renderer>().material;
		this.mat.SetTextureOffset("_MainTex", Vector2.zero);
		// Segment counts of zero or less become 1 so the divisions below never divide by zero.
		bool flag = this.xSegments <= 0;
		if (flag)
		{
			this.xSegments = 1;
		}
		bool flag2 = this.ySegments <= 0;
		if (flag2)
		{
			this.ySegments = 1;
		}
		this.xDivision = 1f / (float)this.xSegments;
		this.yDivision = 1f / (float)this.ySegments;
	}

	private void Update()
	{
		this.time += Time.deltaTime;
		bool flag = this.time >= this.interval;
		if (flag)
		{
			this.time = 0f;
			bool flag2 = this.xSegments > 1;
			if (flag2)
			{
				this.u++;
				bool flag3 = this.u >= this.xSegments;
				if (flag3)
				{
					this.u = 0;
					bool flag4 = this.ySegments > 1;
					if (flag4)
					{
						this.v++;
						bool flag5 = this.v >= this.ySegments;
						if (flag5)
						{
							this.v = 0;
						}
					}
				}
			}
			else
			{
				// A single column advances rows only; with both counts at 1 the offset never
				// moves.
				bool flag6 = this.xSegments == 1 && this.ySegments > 1;
				if (flag6)
				{
					this.v++;
					bool flag7 = this.v >= this.ySegments;
					if (flag7)
					{
						this.v = 0;
					}
				}
			}
			this.mat.SetTextureOffset("_MainTex", new Vector2((float)this.u * this.xDivision, (float)this.v * this.yDivision));
		}
	}
}
