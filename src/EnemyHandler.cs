/*
 * Drives one enemy. Initialise fills its per-type health, damage, speed, sprite row and sound ids
 * from the static tables at the bottom, and must run before Update can act, since health starts at
 * zero. While alive, Update chases and attacks the player and runs a line-of-sight check that
 * switches on agro. GameState.enemyAttackingPlayer holds the index of the one enemy pinned in
 * front of the player: an enemy claims it only when it is INVALID and releases it on moving away
 * or dying. The sprite frame is chosen by offsetting the material's texture from the type's base
 * row.
 */
using UnityEngine;

public class EnemyHandler : MonoBehaviour
{

	/// <summary>
	/// agrod stays true once set by line of sight or SetAgrod; moving is recomputed at each move
	/// check; walkFrame picks which of the two walk frames shows next.
	/// </summary>
	private bool agrod, moving, walkFrame;
	private int type, index;
	private int health, damageImpulse;
	private int agroSoundId, dieSoundId, hitSoundId, walkSoundId;
	/// <summary>
	/// Position scaled by FLOAT_BLOAT and truncated to int, so a drift that stays within one step
	/// of the scaled grid counts as standing still.
	/// </summary>
	private int lastPositionX, lastPositionZ;
	/// <summary>
	/// Countdown timers in seconds, each reduced by Time.deltaTime and reset from a Constant
	/// timeout when it runs out; a positive hurtTime also stops the chase.
	/// </summary>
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

        // For an unknown type these give -1 health, damage and speed and a zero UV, each with a
        // warning; health -1 makes Update treat the enemy as dead.
        health = GetEnemyHealth(type);
        damageImpulse = GetEnemyDamageImpulse(type);
        runSpeed = GetEnemyRunSpeed(type);
        baseUv = GetEnemyUv(type);

        meshRenderer = GetComponentInChildren<MeshRenderer>();
        // Found here, not in Start, so that a load can turn the enemy into a corpse at once.
        controller = GetComponent<CharacterController>();
        billboardHitBox = GetComponentInChildren<BoxCollider>();
        // Reading .material gives this renderer its own material instance, so frame changes affect
        // only this enemy.
        meshRenderer.material.SetTextureOffset("_MainTex", baseUv);

        // Seeded here so the first move check compares against the spawn point rather than zero.
        lastPositionX = (int)(transform.position.x * Constant.FLOAT_BLOAT);
        lastPositionZ = (int)(transform.position.z * Constant.FLOAT_BLOAT);

        // The first line-of-sight check waits a full timeout.
        seeTime = Constant.ENEMY_SEE_TIMEOUT;

        switch (type)
        {
            case Constant.TILE_BAT:
                agroSoundId = Constant.SND_BAT_AGRO;
                dieSoundId = Constant.SND_BAT_DIE;
                hitSoundId = Constant.SND_BAT_HIT;
                walkSoundId = Constant.SND_BAT_WALK;
                break;
            case Constant.TILE_OGRE:
                agroSoundId = Constant.SND_OGRE_AGRO;
                dieSoundId = Constant.SND_OGRE_DIE;
                hitSoundId = Constant.SND_OGRE_HIT;
                walkSoundId = Constant.SND_OGRE_WALK;
                break;
            case Constant.TILE_GHOSTIE:
                agroSoundId = Constant.SND_GHOSTIE_AGRO;
                dieSoundId = Constant.SND_GHOSTIE_DIE;
                hitSoundId = Constant.SND_GHOSTIE_HIT;
                // INVALID fails the index > INVALID test in PlaySound, so a ghostie moves
                // silently.
                walkSoundId = Constant.INVALID;
                break;
            case Constant.TILE_SNAKE:
                agroSoundId = Constant.SND_SNAKE_AGRO;
                dieSoundId = Constant.SND_SNAKE_DIE;
                hitSoundId = Constant.SND_SNAKE_HIT;
                walkSoundId = Constant.SND_SNAKE_WALK;
                break;
            case Constant.TILE_DEMON:
                agroSoundId = Constant.SND_DEMON_AGRO;
                dieSoundId = Constant.SND_DEMON_DIE;
                hitSoundId = Constant.SND_DEMON_HIT;
                walkSoundId = Constant.SND_DEMON_WALK;
                break;
            default:
                // An unknown type leaves all four sound ids at their default of zero.
                Debug.LogWarning("Should not be trying to get sound effects for index: " + type);
                break;
        }
    }

    void Update()
	{
        // Dead enemies skip movement and timers, so the dead frame set by TickleFrame is never
        // overwritten.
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
                GameState.enemyAttackingPlayer = Constant.INVALID;
            }
        }
	}

	void HandleMovement()
	{
		if (agrod && hurtTime <= 0f && GameState.health > 0 && !GameState.usingConsole)
		{
            // The player point takes the enemy's own y, so the distance is measured on the
            // horizontal plane only.
            if (Vector3.Distance(transform.position, new Vector3(playerHandler.transform.position.x, transform.position.y, playerHandler.transform.position.z)) > Constant.ENEMY_MIN_DISTANCE)
			{
				transform.LookAt(new Vector3(playerHandler.transform.position.x, transform.position.y, playerHandler.transform.position.z));
				controller.Move(transform.forward * runSpeed * Time.deltaTime);
				// Kept full while chasing, so the first hit lands one full ENEMY_ATTACK_TIMEOUT
				// after arriving.
				attackTime = Constant.ENEMY_ATTACK_TIMEOUT;
                if (GameState.enemyAttackingPlayer == index)
                {
                    GameState.enemyAttackingPlayer = Constant.INVALID;
                }
            }
			else
			{
				// Close enough to attack
				if (GameState.enemyAttackingPlayer == Constant.INVALID)
				{
				    // Hold this enemy in place in front while attacking, until player dies or moves away
                    Vector3 pos = playerHandler.transform.position + playerHandler.transform.forward * Constant.ENEMY_STICK_DISTANCE;
                    transform.position = new Vector3(pos.x, transform.position.y, pos.z);
                    GameState.enemyAttackingPlayer = index;
				}

				// This runs whether or not this enemy holds the attacker slot, so several enemies
				// in range can all deal damage.
				if (attackTime > 0f)
				{
					attackTime -= Time.deltaTime;
				}
				else
				{
					// For a bat this passes 10, from GetEnemyDamageImpulse.
					gameHandler.Impulse(damageImpulse);
					attackTime = Constant.ENEMY_ATTACK_TIMEOUT;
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
                // On a miss the out struct has a null collider; any collider nearer than the
                // player stops agro.
                Physics.Linecast(transform.position, playerHandler.transform.position, out hit, 31);

				if (hit.collider != null && hit.collider.name.Equals("PlayerHandler") && !agrod)
				{
                    PlaySound(agroSoundId);
					agrod = true;
				}
			}
			// Reset whether or not the check ran, so a dead player or no target still waits a full
			// period before the next try.
			seeTime = Constant.ENEMY_SEE_TIMEOUT;
		}

		if (moveCheckTime > 0f)
		{
			moveCheckTime -= Time.deltaTime;
		}
		else
		{
			moving = lastPositionX != (int)(transform.position.x * Constant.FLOAT_BLOAT) || lastPositionZ != (int)(transform.position.z * Constant.FLOAT_BLOAT);
			lastPositionX = (int)(transform.position.x * Constant.FLOAT_BLOAT);
			lastPositionZ = (int)(transform.position.z * Constant.FLOAT_BLOAT);
			moveCheckTime = Constant.ENEMY_MOVE_CHECK_TIMEOUT;
		}

		// Walk sound and animation only advance while moving; once stopped, the last frame stays.
		if (moving)
		{
			if (walkSoundTime > 0f)
			{
				walkSoundTime -= Time.deltaTime;
			}
			else
			{
				PlaySound(walkSoundId);
				walkSoundTime = Constant.ENEMY_WALK_SOUND_TIMEOUT;
			}

			if (walkFrameTime > 0f)
			{
				walkFrameTime -= Time.deltaTime;
			}
			else
			{
				meshRenderer.material.SetTextureOffset("_MainTex", walkFrame ? baseUv : baseUv + Constant.ENEMY_WALK_UV);
				walkFrame = !walkFrame;
				walkFrameTime = Constant.ENEMY_WALK_FRAME_TIMEOUT;
			}
		}

		if (hurtTime > 0f)
		{
			// The hurt frame is forced every frame of the stagger, overriding the walk animation.
			meshRenderer.material.SetTextureOffset("_MainTex", baseUv + (health > 0 ? Constant.ENEMY_HURT_UV : Constant.ENEMY_DEAD_UV));
			hurtTime -= Time.deltaTime;
			if (hurtTime <= 0f)
			{
				// When the stagger ends, this restores whichever walk frame was current.
				meshRenderer.material.SetTextureOffset("_MainTex", walkFrame ? baseUv : baseUv + Constant.ENEMY_WALK_UV);
			}
		}
	}

	/// <summary>
	/// A hit plays the hit sound, starts the stagger and refills attackTime, so it also delays the
	/// enemy's next attack by a full timeout. Overkill leaves health negative, which every check
	/// still treats as dead.
	/// </summary>
	public void Hurt(int amount)
	{
        PlaySound(hitSoundId);
        health -= amount;
        hurtTime = Constant.ENEMY_HURT_TIMEOUT;
        attackTime = Constant.ENEMY_ATTACK_TIMEOUT;
        if (health <= 0)
        {
            if (type == Constant.TILE_SNAKE || type == Constant.TILE_DEMON)
            {
                gameHandler.Impulse(1);
            }
            TickleFrame();
            PlaySound(dieSoundId);
        }
    }

    /// <summary>
    /// The parameter is a sound id into prefabStore.sounds and shadows the enemy's index field.
    /// </summary>
    private void PlaySound(int index)
    {
        if(index > Constant.INVALID)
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

    /// <summary>
    /// Unlike the line-of-sight path, setting agro here plays no agro sound.
    /// </summary>
    public void SetAgrod(bool agrod)
    {
        this.agrod = agrod;
    }

    public int GetHealth()
    {
        return health;
    }

    /// <summary>
    /// A value of zero or below turns the enemy into a corpse at once through TickleFrame; a
    /// positive value leaves its colliders and frame unchanged.
    /// </summary>
    public void SetHealth(int health)
    {
        this.health = health;
        TickleFrame();
    }

    /// <summary>
    /// Each type sits one row lower, in steps of 0.125 of the texture height; the walk, hurt and
    /// dead offsets are added to this base.
    /// </summary>
    public static Vector2 GetEnemyUv(int enemy)
    {
        switch (enemy)
        {
            case Constant.TILE_BAT: return new Vector2(0.000f, 0.000f);
            case Constant.TILE_OGRE: return new Vector2(0.000f, 0.125f);
            case Constant.TILE_GHOSTIE: return new Vector2(0.000f, 0.250f);
            case Constant.TILE_SNAKE: return new Vector2(0.000f, 0.375f);
            case Constant.TILE_DEMON: return new Vector2(0.000f, 0.500f);
        }
        Debug.LogWarning("Should not be trying to get enemy UV coordinates for index: " + enemy);
        return Vector2.zero;
    }

    public static int GetEnemyHealth(int enemy)
    {
        switch (enemy)
        {
            case Constant.TILE_BAT: return 2;
            case Constant.TILE_OGRE: return 10;
            case Constant.TILE_GHOSTIE: return 10;
            case Constant.TILE_SNAKE: return 50;
            case Constant.TILE_DEMON: return 100;
        }
        Debug.LogWarning("Should not be trying to get enemy health for index: " + enemy);
        return -1;
    }

    public static int GetEnemyDamageImpulse(int enemy)
    {
        switch (enemy)
        {
            case Constant.TILE_BAT: return 10;
            case Constant.TILE_OGRE: return 11;
            case Constant.TILE_GHOSTIE: return 12;
            case Constant.TILE_SNAKE: return 12;
            case Constant.TILE_DEMON: return 13;
        }
        Debug.LogWarning("Should not be trying to get enemy damage for index: " + enemy);
        return -1;
    }

    public static float GetEnemyRunSpeed(int enemy)
    {
        switch (enemy)
        {
            case Constant.TILE_BAT: return 8f;
            case Constant.TILE_OGRE: return 8f;
            case Constant.TILE_GHOSTIE: return 4f;
            case Constant.TILE_SNAKE: return 16f;
            case Constant.TILE_DEMON: return 8f;
        }
        Debug.LogWarning("Should not be trying to get enemy run speed for index: " + enemy);
        return -1f;
    }

    /// <summary>
    /// Called after any health change; at zero or below it destroys the controller and the child
    /// hit box, so no collider remains on the corpse, and it shows the dead frame.
    /// </summary>
    void TickleFrame()
    {
        if (health <= 0)
        {
            Destroy(controller);
            Destroy(billboardHitBox);
            meshRenderer.material.SetTextureOffset("_MainTex", baseUv + Constant.ENEMY_DEAD_UV);
        }
    }
}
