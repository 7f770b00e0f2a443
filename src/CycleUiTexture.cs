/*
 * Animates a RawImage through a grid sheet of xSegments by ySegments frames, moving on one frame
 * every interval seconds: along a row first, then up to the next row, wrapping back to the first
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CycleUiTexture : MonoBehaviour
{
	public int xSegments;
	public int ySegments;
	public float interval;

	int u = 0;
	int v = 0;
	float time = 0.0f;
	float xSize;
	float ySize;

	RawImage image;

	private void Start()
	{
		// Counts below one become one so the size divisions below cannot divide by zero.
		if(xSegments <= 0)
		{
			xSegments = 1;
		}
		if(ySegments <= 0)
		{
			ySegments = 1;
		}
		xSize = 1.0f / xSegments;
		ySize = 1.0f / ySegments;
		image = GetComponent<RawImage>();
	}

	private void Update()
	{
		time += Time.deltaTime;
		if(time >= interval)
		{
			time = 0.0f;
			if(xSegments > 1)
			{
				u++;
				if(u >= xSegments)
				{
					u = 0;
					if(ySegments > 1)
					{
						v++;
						if(v >= ySegments)
						{
							v = 0;
						}
					}
				}
			}
			else if(xSegments == 1 && ySegments > 1)
			{
				v++;
				if(v >= ySegments)
				{
					v = 0;
				}
			}
			image.uvRect = new Rect(u * xSize, v * ySize, xSize, ySize);
		}
	}
}
