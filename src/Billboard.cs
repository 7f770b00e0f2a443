/*
 * Keeps the object upright and turned toward the main camera every frame.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	private Transform mainCameraTransform;

	private void Start()
	{
		mainCameraTransform = Camera.main.transform;
	}

	private void Update()
	{
		Vector3 position = new Vector3(mainCameraTransform.position.x, transform.position.y, mainCameraTransform.position.z);
		transform.LookAt(position);
		// LookAt aims local forward at the camera; the half turn aims the object's back at it
		// instead.
		transform.Rotate(0.0f, 180.0f, 0.0f);
	}
}
