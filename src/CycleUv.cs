/*
 * Animates a material by stepping its main texture offset through a grid of equal cells, one cell
 * per interval seconds. Start caches the material instance and cell fractions that Update reads.
 * With 4 by 2 segments the offsets run (0,0), (0.25,0), (0.5,0), (0.75,0), (0,0.5) through eight
 * cells, then repeat.
 */
using UnityEngine;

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
		// Counts below one become one, so the divisions below never divide by zero.
		if (this.xSegments <= 0)
		{
			this.xSegments = 1;
		}
		if (this.ySegments <= 0)
		{
			this.ySegments = 1;
		}
		this.xDivision = 1f / this.xSegments;
		this.yDivision = 1f / this.ySegments;
	}

	private void Update()
	{
		this.time += Time.deltaTime;
		if (this.time >= this.interval)
		{
			// Resetting to zero rather than subtracting interval drops any overshoot.
			this.time = 0f;
			if (this.xSegments > 1)
			{
				this.u++;
				if (this.u >= this.xSegments)
				{
					this.u = 0;
					if (this.ySegments > 1)
					{
						this.v++;
						if (this.v >= this.ySegments)
						{
							this.v = 0;
						}
					}
				}
			}
			else
			{
				if (this.xSegments == 1 && this.ySegments > 1)
				{
					this.v++;
					if (this.v >= this.ySegments)
					{
						this.v = 0;
					}
				}
			}
			this.mat.SetTextureOffset("_MainTex", new Vector2(this.u * this.xDivision, this.v * this.yDivision));
		}
	}
}
