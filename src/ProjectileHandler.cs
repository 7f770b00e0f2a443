/*
 * Flies an activated projectile along its local forward axis while the game runs and the console
 * is closed; on hitting anything but the player it hurts any EnemyHandler on the hit object or its
 * parents, moves off screen and deactivates.
 */
using UnityEngine;

public class ProjectileHandler : MonoBehaviour
{
	private bool active = false;

	private Vector3 translation = new Vector3(0.0f, 0.0f, Constant.PROJECTILE_SPEED);

	private void Update()
	{
		if(GameState.runGame && !GameState.usingConsole && active)
		{
			transform.Translate(translation * Time.deltaTime);
		}
	}

	private void OnTriggerEnter(Collider collider)
    {
		if(active)
		{
			GameObject hitObject = collider.gameObject;
			EnemyHandler enemy = hitObject.GetComponent<EnemyHandler>();
			if(enemy == null)
			{
				enemy = hitObject.GetComponentInParent<EnemyHandler>();
			}
			if(hitObject.GetComponent<PlayerHandler>() == null)
			{
				if(enemy != null)
				{
					enemy.Hurt(Constant.PROJECTILE_DAMAGE);
				}
				transform.localPosition = Constant.OFF_SCREEN_3D;
				SetActive(false);
			}
		}
    }

	/// <summary>
	/// Only flips the flag; the GameObject itself stays enabled.
	/// </summary>
	public void SetActive(bool active)
	{
		this.active = active;
	}
}
