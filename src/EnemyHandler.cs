using UnityEngine;

/// <summary>
/// One enemy's life cycle: sight check, chase, melee attack on a fixed interval, hurt flash and
/// corpse frame. Type must be one of -12 to -16; other values log warnings and leave health at -1,
/// so the enemy counts as dead from the start.
/// </summary>
public class EnemyHandler : MonoBehaviour
{

	private bool agrod, moving, walkFrame;
	private int type, index;
	private int health, damageImpulse;
	private int agroSoundId, dieSoundId, hitSoundId, walkSoundId;
	private int lastPositionX, lastPositionZ;
	private float runSpeed, seeTime, walkSoundTime, walkFrameTime, attackTime, hurtTime, moveCheckTime;
	private Vector2 baseUv;
	private RaycastHit hit;

    private MeshRenderer meshRenderer;
    private AudioSource sounder;
    private CharacterController controller;
    private BoxCollider billboardHitBox;

    private PrefabStore prefabStore;
    private GameHandler gameHandler;
    private PlayerHandler playerHandler;

	void Start()
	{
        sounder = GetComponent<AudioSource>();
    }

    public void Initialise(int type, PrefabStore prefabStore, GameHandler gameHandler, PlayerHandler playerHandler, int index)
    {
        this.type = type;
        this.prefabStore = prefabStore;
        this.gameHandler = gameHandler;
        this.playerHandler = playerHandler;
        this.index = index;

        health = GetEnemyHealth(type);
        damageImpulse = GetEnemyDamageImpulse(type);
        runSpeed = GetEnemyRunSpeed(type);
        baseUv = GetEnemyUv(type);

        meshRenderer = GetComponentInChildren<MeshRenderer>();
        // Found here, not in Start, so that a load can turn the enemy into a corpse at once.
        controller = GetComponent<CharacterController>();
        billboardHitBox = GetComponentInChildren<BoxCollider>();
        meshRenderer.material.SetTextureOffset("_MainTex", baseUv);

        // Seeds the movement check so the first comparison does not report movement that never
        // happened.
        lastPositionX = (int)(transform.position.x * 100f);
        lastPositionZ = (int)(transform.position.z * 100f);

        seeTime = 0.25f;

        switch (type)
        {
            case -12:
                agroSoundId = 11;
                dieSoundId = 12;
                hitSoundId = 13;
                walkSoundId = 14;
                break;
            case -13:
                agroSoundId = 15;
                dieSoundId = 16;
                hitSoundId = 17;
                walkSoundId = 18;
                break;
            case -14:
                agroSoundId = 19;
                dieSoundId = 20;
                hitSoundId = 21;
                walkSoundId = -1;
                break;
            case -15:
                agroSoundId = 23;
                dieSoundId = 24;
                hitSoundId = 25;
                walkSoundId = 26;
                break;
            case -16:
                agroSoundId = 27;
                dieSoundId = 28;
                hitSoundId = 29;
                walkSoundId = 30;
                break;
            default:
                Debug.LogWarning("Should not be trying to get sound effects for index: " + type);
                break;
        }
    }

    void Update()
	{
        if (health > 0)
        {
            HandleMovement();
            HandleTimers();
        }
        else
        {
            // Dead, don't attack, let something else
            if (GameState.enemyAttackingPlayer == index) 
            {
                GameState.enemyAttackingPlayer = -1;
            }
        }
	}

	void HandleMovement()
	{
		if (agrod && hurtTime <= 0f && GameState.health > 0 && !GameState.usingConsole)
		{
            if (Vector3.Distance(transform.position, new Vector3(playerHandler.transform.position.x, transform.position.y, playerHandler.transform.position.z)) > 7f)
			{
				transform.LookAt(new Vector3(playerHandler.transform.position.x, transform.position.y, playerHandler.transform.position.z));
				controller.Move(transform.forward * runSpeed * Time.deltaTime);
				// Resetting while chasing gives the player a 0.5 s grace period after the enemy
				// comes into range before the first hit.
				attackTime = 0.5f;
                if (GameState.enemyAttackingPlayer == index)
                {
                    GameState.enemyAttackingPlayer = -1;
                }
            }
			else
			{
				// Close enough to attack
				if (GameState.enemyAttackingPlayer == -1)
				{
				    // Hold this enemy in place in front while attacking, until player dies or moves away
                    Vector3 pos = playerHandler.transform.position + playerHandler.transform.forward * 5f;
                    transform.position = new Vector3(pos.x, transform.position.y, pos.z);
                    GameState.enemyAttackingPlayer = index;
				}

				if (attackTime > 0f)
				{
					attackTime -= Time.deltaTime;
				}
				else
				{
					gameHandler.Impulse(damageImpulse);
					attackTime = 0.5f;
				}
			}
		}
	}

	void HandleTimers()
	{
		if (seeTime > 0f)
		{
			seeTime -= Time.deltaTime;
		}
		else
		{
			if (GameState.target && GameState.health > 0)
			{
                // Layer mask 31 limits which layers block or receive the ray. Sight counts only if
                // the first thing hit is the object named "PlayerHandler", so walls in between
                // prevent aggro.
                Physics.Linecast(transform.position, playerHandler.transform.position, out hit, 31);

				if (hit.collider != null && hit.collider.name.Equals("PlayerHandler") && !agrod)
				{
                    PlaySound(agroSoundId);
					agrod = true;
				}
			}
			seeTime = 0.25f;
		}

		if (moveCheckTime > 0f)
		{
			moveCheckTime -= Time.deltaTime;
		}
		else
		{
			// Positions are compared as whole hundredths of a unit, so drift under 0.01 within the
			// 0.1 s window does not count as walking. For example, x moving from 1.234 to 1.238
			// stays at 123.
			moving = lastPositionX != (int)(transform.position.x * 100f) || lastPositionZ != (int)(transform.position.z * 100f);
			lastPositionX = (int)(transform.position.x * 100f);
			lastPositionZ = (int)(transform.position.z * 100f);
			moveCheckTime = 0.1f;
		}

		if (moving)
		{
			if (walkSoundTime > 0f)
			{
				walkSoundTime -= Time.deltaTime;
			}
			else
			{
				PlaySound(walkSoundId);
				walkSoundTime = 0.4f;
			}

			if (walkFrameTime > 0f)
			{
				walkFrameTime -= Time.deltaTime;
			}
			else
			{
				meshRenderer.material.SetTextureOffset("_MainTex", walkFrame ? baseUv : baseUv + Constant.ENEMY_WALK_UV);
				walkFrame = !walkFrame;
				walkFrameTime = 0.2f;
			}
		}

		if (hurtTime > 0f)
		{
			// Re-applied every frame during the flash so the walk animation cannot overwrite it. A
			// dying enemy shows the dead frame here instead of the hurt frame.
			meshRenderer.material.SetTextureOffset("_MainTex", baseUv + (health > 0 ? Constant.ENEMY_HURT_UV : Constant.ENEMY_DEAD_UV));
			hurtTime -= Time.deltaTime;
			if (hurtTime <= 0f)
			{
				// After the flash, restores whichever walk frame was last shown. A dead enemy
				// never reaches this because Update stops calling HandleTimers.
				meshRenderer.material.SetTextureOffset("_MainTex", walkFrame ? baseUv : baseUv + Constant.ENEMY_WALK_UV);
			}
		}
	}

	public void Hurt(int amount)
	{
        PlaySound(hitSoundId);
        health -= amount;
        hurtTime = 0.1f;
        // Being hit also delays the enemy's next attack by 0.5 s. The chase itself is paused for
        // the 0.1 s hurt time.
        attackTime = 0.5f;
        if (health <= 0)
        {
            // Only the two toughest types fire this extra impulse on death. It can fire more than
            // once if the enemy is hit again after dying.
            if (type == -15 || type == -16)
            {
                gameHandler.Impulse(1);
            }
            TickleFrame();
            PlaySound(dieSoundId);
        }
    }

    private void PlaySound(int index)
    {
        // A sound id of -1 means the type has no sound for that event, as with type -14's walk
        // sound.
        if(index > -1)
        {
            sounder.PlayOneShot(prefabStore.sounds[index]);
        }
    }

    public bool IsAlive()
    {
        return health > 0;
    }

    public bool IsAgrod()
    {
        return agrod;
    }

    public void SetAgrod(bool agrod)
    {
        this.agrod = agrod;
    }

    public int GetHealth()
    {
        return health;
    }

    public void SetHealth(int health)
    {
        this.health = health;
        // Setting health to zero or below turns the enemy into a corpse right away.
        TickleFrame();
    }

    public static Vector2 GetEnemyUv(int enemy)
    {
        switch (enemy)
        {
            case -12: return new Vector2(0.000f, 0.000f);
            case -13: return new Vector2(0.000f, 0.125f);
            case -14: return new Vector2(0.000f, 0.250f);
            case -15: return new Vector2(0.000f, 0.375f);
            case -16: return new Vector2(0.000f, 0.500f);
        }
        Debug.LogWarning("Should not be trying to get enemy UV coordinates for index: " + enemy);
        return Vector2.zero;
    }

    public static int GetEnemyHealth(int enemy)
    {
        switch (enemy)
        {
            case -12: return 2;
            case -13: return 10;
            case -14: return 10;
            case -15: return 50;
            case -16: return 100;
        }
        Debug.LogWarning("Should not be trying to get enemy health for index: " + enemy);
        return -1;
    }

    public static int GetEnemyDamageImpulse(int enemy)
    {
        switch (enemy)
        {
            case -12: return 10;
            case -13: return 11;
            case -14: return 12;
            case -15: return 12;
            case -16: return 13;
        }
        Debug.LogWarning("Should not be trying to get enemy damage for index: " + enemy);
        return -1;
    }

    public static float GetEnemyRunSpeed(int enemy)
    {
        switch (enemy)
        {
            case -12: return 8f;
            case -13: return 8f;
            case -14: return 4f;
            case -15: return 16f;
            case -16: return 8f;
        }
        Debug.LogWarning("Should not be trying to get enemy run speed for index: " + enemy);
        return -1f;
    }

    void TickleFrame()
    {
        if (health <= 0)
        {
            // Removing the controller and hit box stops further movement and hits. Later Hurt
            // calls can still reach this method and destroy them again.
            Destroy(controller);
            Destroy(billboardHitBox);
            meshRenderer.material.SetTextureOffset("_MainTex", baseUv + Constant.ENEMY_DEAD_UV);
        }
    }
}
