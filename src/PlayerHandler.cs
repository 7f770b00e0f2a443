/*
 * Drives the first-person player each frame: it turns keyboard, mouse, gamepad or Android touch
 * input into movement, tracks which 10-unit tile the player stands on, reveals a 64 by 64 minimap,
 * collects pickups underfoot, runs item actions and animates the HUD. Update runs these steps in a
 * fixed order, and only while GameState.runGame is set and the console is closed. GrabInput must
 * run first, because every later step reads the input fields it fills. Most shared state lives in
 * the static GameState, which this class both reads and writes. Other scripts call the public
 * methods to hurt, heal, move or respawn the player and to save or restore which map tiles are
 * revealed. The map texture and revealed grid are only created in Spawn, so Spawn must run before
 * any map code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayerHandler : MonoBehaviour
{

  public int itemIconsX;
  public int itemIconWidth;
  public int healthBarWidth;
  public int itemBobExtent;

  /// <summary>
  /// Holds two frames per item, indexed by GameState.item: the idle frame at item*2 and the use
  /// frame at item*2+1.
  /// </summary>
  public Texture[] itemImages;

  bool moving;

  /// <summary>
  /// Set by HitTile when it changes the world, so that HandleMap redraws and applies the map even
  /// if the player has not moved.
  /// </summary>
  bool mapUpdated;
  bool itemLabelShown;

  // Input
  bool inputAttack;
  bool inputChangeItem;
  bool inputShift;
  bool inputJump;
  bool inputFly;
  bool inputDuck;
  bool inputF5;
  bool inputF9;

  // Map
  bool[,] revealedTiles;
  int tileX;
  int tileY;
  int tileZ;
  int iAngleY;
  /// <summary>
  /// These hold the tile and whole-degree yaw from the last map redraw. HandleMap compares them
  /// with the current values to decide whether to redraw.
  /// </summary>
  int lastTileX;
  int lastTileY;
  int lastTileZ;
  int lastIAngleY;

  /// <summary>
  /// Next slot of the projectile ring buffer. It wraps to 0 at MAX_PROJECTILES, so the oldest shot
  /// is reused once every slot has been fired.
  /// </summary>
  int projectileIndex;
  
  float keyboardMoveX;
  float keyboardMoveY;
  float dpadMoveX;
  float inputScroll;
  float mouseMoveY;
  float mouseMoveX;
  float angleX;
  float angleY;
  float angleZ;
  float glowAngle;
  float itemBobAngle;
  float itemFrameTime;
  float promptCheckTime;
  float pickupVignetteAlpha;
  float hurtVignetteAlpha;
  
  /// <summary>
  /// Screen position where the current left-half touch began. Later touch movement is measured from
  /// this point to get the dpad direction.
  /// </summary>
  float initialDpadX;
  float initialDpadY;
  /// <summary>
  /// Seconds a touch has stayed stationary. It is reset by any other touch phase.
  /// </summary>
  float dpadTimeout;

  Vector3 horizontalMovement;
  /// <summary>
  /// A field rather than a local, so falling speed builds up across frames while airborne.
  /// </summary>
  Vector3 verticalMovement;
  Vector3 inputVector;
  Vector3 itemRestPosition;

  Transform glow;

  RectTransform selectorIcon;
  RectTransform healthBar;
  RectTransform arrow;
  RectTransform dpad;

  RawImage item;
  RawImage itemMap;
  RawImage pickupVignette;
  RawImage hurtVignette;
  RawImage healthBarImage;

  Text healthCount;
  Text healthCountBackup;
  Text keyCount;
  Text potionCount;

  GameObject keyIcon;
  GameObject potionIcon;
  GameObject wandIcon;
  GameObject upButton;
  GameObject downButton;
  GameObject leftButton;
  GameObject rightButton;
  GameObject itemLabel;

  Transform[] projectiles;

  PrefabStore prefabStore;
  GameHandler gameHandler;
  ConsoleHandler consoleHandler;
  WorldHandler worldHandler;
  ProjectileHandler[] projectileHandlers;

  Texture2D map;

  RaycastHit hit;

  AudioSource sounder;

  CharacterController controller;

  Touch mouseTouch;

  /// <summary>
  /// Caches the scene objects by name, hides the item label and the vignettes, and pools
  /// MAX_PROJECTILES inactive projectiles under the world so that shooting never has to instantiate
  /// one.
  /// </summary>
  void Start() {

    sounder = GetComponent<AudioSource>();

    controller = GetComponent<CharacterController>();

    glow = GameObject.Find("Glow").transform;
    selectorIcon = GameObject.Find("SelectorIcon").GetComponent<RectTransform>();
    healthBar = GameObject.Find("HealthBar").GetComponent<RectTransform>();
    arrow = GameObject.Find("Arrow").GetComponent<RectTransform>();
    dpad = GameObject.Find("Dpad").GetComponent<RectTransform>();

    healthBarImage = healthBar.GetComponent<RawImage>();

    keyIcon = GameObject.Find("KeyIcon");
    potionIcon = GameObject.Find("PotionIcon");
    wandIcon = GameObject.Find("WandIcon");
    upButton = GameObject.Find("UpButton");
    downButton = GameObject.Find("DownButton");
    leftButton = GameObject.Find("LeftButton");
    rightButton = GameObject.Find("RightButton");
    itemLabel = GameObject.Find("ItemLabel");

    itemLabel.SetActive(false);

    item = GameObject.Find("Item").GetComponent<RawImage>();
    itemMap = GameObject.Find("ItemMap").GetComponent<RawImage>();
    pickupVignette = GameObject.Find("PickupVignette").GetComponent<RawImage>();
    hurtVignette = GameObject.Find("HurtVignette").GetComponent<RawImage>();

    healthCount = GameObject.Find("HealthCount").GetComponent<Text>();
    healthCountBackup = GameObject.Find("HealthCountBackup").GetComponent<Text>();
    keyCount = GameObject.Find("KeyCount").GetComponent<Text>();
    potionCount = GameObject.Find("PotionCount").GetComponent<Text>();

    prefabStore = GameObject.Find("PrefabStore").GetComponent<PrefabStore>();
    gameHandler = GameObject.Find("GameHandler").GetComponent<GameHandler>();
    consoleHandler = GameObject.Find("ConsoleHandler").GetComponent<ConsoleHandler>();
    worldHandler = GameObject.Find("WorldHandler").GetComponent<WorldHandler>();

    // The item rests one bob extent below its anchor. HandleUi then adds ±itemBobExtent, so the
    // item moves between twice the extent below the anchor and the anchor itself.
    itemRestPosition = new Vector3(0f, -itemBobExtent, 0f);

    pickupVignette.color = Constant.INVISIBLE_COLOUR;
    hurtVignette.color = Constant.INVISIBLE_COLOUR;

    projectiles = new Transform[Constant.MAX_PROJECTILES];
    projectileHandlers = new ProjectileHandler[Constant.MAX_PROJECTILES];

    for (int i=0; i<Constant.MAX_PROJECTILES; i++) {
      // Projectiles are parented to the world, so the localPosition set in ShootProjectile is in
      // the world's space.
      GameObject projectile = Instantiate(prefabStore.prefabs[Constant.GO_PROJECTILE], worldHandler.transform);
      projectile.transform.localPosition = Constant.OFF_SCREEN_3D;
      projectileHandlers[i] = projectile.GetComponent<ProjectileHandler>();
      projectileHandlers[i].SetActive(false);
      projectiles[i] = projectile.transform;
    }
  }

  void Update() {

    if (!GameState.runGame || GameState.usingConsole) {
      return;
    }

    GrabInput();

    HandleMovement();
    UpdateTile();
    HandleMap();
    HandleFeet();
    HandleItem();
    HandleGlow();
    HandleUi();
    HandleTimers();
  }

  void GrabInput() {

    // On Android the horizontal axis drives dpadMoveX, which turns the player instead of strafing,
    // and mouse look is zeroed.
    if (GameState.android) {
      dpadMoveX = Input.GetAxis("Horizontal");
      mouseMoveY = 0f;
      mouseMoveX = 0f;
    } else {
      keyboardMoveX = Input.GetAxis("Horizontal");
      mouseMoveX = GameState.mouseLook ? Input.GetAxis("Mouse X") : 0f;
      mouseMoveY = GameState.mouseLook ? Input.GetAxis("Mouse Y") : 0f;
    }
    keyboardMoveY = Input.GetAxis("Vertical");
    inputScroll = Input.GetAxis("Mouse ScrollWheel");
    inputChangeItem = Input.GetKeyDown(KeyCode.Joystick1Button1);
    inputJump = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Joystick1Button0);
    inputFly = Input.GetKey(KeyCode.Space);
    // On Android, jump also counts as attack. The touch handling below can still overwrite
    // inputAttack.
    inputAttack = Input.GetMouseButtonDown(0) || (GameState.android && inputJump);
    inputShift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    inputDuck = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    inputF5 = Input.GetKeyDown(KeyCode.F5);
    inputF9 = Input.GetKeyDown(KeyCode.F9);

    GameState.cursorState = CursorLockMode.Locked;

    if (GameState.android) {

      int halfScreenWidth = Screen.width / 2;

      float newMoveX = 0f;
      float newMoveY = 0f;
      
      bool touching = false;

      // Input.touches is copied into a list first, and every later check reads the copy.
      List<Touch> touches = new List<Touch>();

      foreach(Touch touch in Input.touches) {
        touches.Add(touch);
      }

      foreach (Touch touch in touches) {
        switch (touch.phase) {
          case TouchPhase.Began:
            if (!EventSystem.current.IsPointerOverGameObject(touch.fingerId) && !EventSystem.current.IsPointerOverGameObject()) {
              // A touch on the right half of the screen attacks unless it lands in the bottom 64
              // pixels. A touch on the left half places the dpad where the finger went down and
              // records that point as the origin.
              if (touch.position.x > halfScreenWidth) {
                inputAttack = touch.position.y > 64f;
              } else {
                dpad.gameObject.SetActive(true);
                upButton.SetActive(false);
                downButton.SetActive(false);
                leftButton.SetActive(false);
                rightButton.SetActive(false);
                dpad.position = new Vector3(touch.position.x, touch.position.y, transform.position.z);
                initialDpadX = touch.position.x;
                initialDpadY = touch.position.y;
              }
            }
            touching = true;
            break;
          case TouchPhase.Moved:
          case TouchPhase.Stationary:
            if (!EventSystem.current.IsPointerOverGameObject(touch.fingerId) && !EventSystem.current.IsPointerOverGameObject() && touch.position.x < halfScreenWidth) {
              dpad.gameObject.SetActive(true);
              // The four sector tests below overlap by 45 degrees, so diagonals set two
              // directions. For example, an angle of 45 is under 67.5 and at least 22.5, so it
              // sets both newMoveY = 1 and newMoveX = 1, while 90 sets only newMoveX = 1.
              float angle = GeneralUtil.ATanFull(initialDpadX - touch.position.x, initialDpadY - touch.position.y);
              // SqrMagnitude gives a squared pixel distance, so GameState.dpadDistance is compared
              // as a squared value. Inside that dead zone no direction is set.
              if (Vector2.SqrMagnitude(new Vector2(initialDpadX, initialDpadY) - new Vector2(touch.position.x, touch.position.y)) > GameState.dpadDistance) {
                upButton.SetActive(false);
                downButton.SetActive(false);
                leftButton.SetActive(false);
                rightButton.SetActive(false);
                if (angle >= 292.5f || angle < 67.5f) { newMoveY = 1f; upButton.SetActive(true); }
                if (angle >= 22.5f && angle < 157.5f) { newMoveX = 1f; rightButton.SetActive(true); }
                if (angle >= 112.5f && angle < 247.5f) { newMoveY = -1f; downButton.SetActive(true); }
                if (angle >= 202.5f && angle < 337.5f) { newMoveX = -1f; leftButton.SetActive(true); }
              } else {
                upButton.SetActive(false);
                downButton.SetActive(false);
                leftButton.SetActive(false);
                rightButton.SetActive(false);
              }
            }
            touching = true;
            break;
          default:
            dpad.gameObject.SetActive(false);
            upButton.SetActive(false);
            downButton.SetActive(false);
            leftButton.SetActive(false);
            rightButton.SetActive(false);
            break;
        }
        // This runs after the switch, so in the frame the timeout passes it hides the dpad that
        // the Stationary case has just shown again.
        if (touch.phase == TouchPhase.Stationary) {
          dpadTimeout += Time.deltaTime;
          // If you tap on the screen and don't move it for ages, the dpad vanishes, allowing you to play with a pencil or whatever
          if (dpadTimeout > 10f) {
            dpad.gameObject.SetActive(false);
            upButton.SetActive(false);
            downButton.SetActive(false);
            leftButton.SetActive(false);
            rightButton.SetActive(false);
          }
        } else {
          dpadTimeout = 0f;
        }
      }

      // The dpad's horizontal result goes to dpadMoveX, which turns the player, and its vertical
      // result to keyboardMoveY, which moves forward or back. With no touches, the values left by
      // GetAxis at the top are kept.
      if (touching) {
        dpadMoveX = newMoveX;
        keyboardMoveY = newMoveY;
      } else {
        dpad.gameObject.SetActive(false);
        upButton.SetActive(false);
        downButton.SetActive(false);
        leftButton.SetActive(false);
        rightButton.SetActive(false);
      }
    }

  }

  /// <summary>
  /// Turns and moves the player using this frame's input, then respawns the player if they fall
  /// below -MAP_BOUND. horizontalMovement and verticalMovement are speeds, and Move scales them by
  /// deltaTime.
  /// </summary>
  void HandleMovement() {

    if (GameState.mouseLook) {
      // Mouse up lowers angleX, so negative pitch means looking up. The clamp to ±89.9 keeps the
      // view from flipping over the vertical.
      angleX -= mouseMoveY * GameState.mouseSensitivity;
      if (angleX > 89.9f) {
        angleX = 89.9f;
      }
      if (angleX < -89.9f) {
        angleX = -89.9f;
      }
      angleY += mouseMoveX * GameState.mouseSensitivity;
      iAngleY = (int)angleY;
      transform.localEulerAngles = new Vector3(0f, angleY, 0f);
    }

    if (dpadMoveX > Constant.MIN_MOVEMENT) {
      angleY += GameState.dpadTurnSpeed * Time.deltaTime;
      iAngleY = (int)angleY;
      transform.localEulerAngles = new Vector3(0f, angleY, 0f);
    }
    else if (dpadMoveX < -Constant.MIN_MOVEMENT) {
      angleY -= GameState.dpadTurnSpeed * Time.deltaTime;
      iAngleY = (int)angleY;
      transform.localEulerAngles = new Vector3(0f, angleY, 0f);
    }

    horizontalMovement.x = 0f;
    horizontalMovement.z = 0f;

    float movementSpeed = inputShift ? Constant.RUN_SPEED : Constant.WALK_SPEED;

    inputVector.x = keyboardMoveX;
    inputVector.y = keyboardMoveY;
    // Normalizing stops diagonal input from being faster. For example, (1, 1) becomes about
    // (0.707, 0.707).
    inputVector = Vector3.Normalize(inputVector);

    horizontalMovement += transform.forward * inputVector.y * movementSpeed;
    horizontalMovement += transform.right * inputVector.x * movementSpeed;

    // In clip or fly mode, moving forward climbs or sinks with the view pitch. For example, angleX
    // = -30 gives -sin(-30°) = 0.5, so forward adds 0.5 × SWIM_SPEED upward. Fly input then
    // overrides that value, and duck overrides fly because it is checked last.
    if (GameState.clip || GameState.fly) {
      if (inputVector.y > 0f) {
        verticalMovement.y = -Mathf.Sin(angleX * Mathf.Deg2Rad) * Constant.SWIM_SPEED;
      } else if (inputVector.y < 0f) {
        verticalMovement.y = Mathf.Sin(angleX * Mathf.Deg2Rad) * Constant.SWIM_SPEED;
      } else {
        verticalMovement.y = 0f;
      }
      if (inputFly) {
        verticalMovement.y = Constant.SWIM_UP_POWER;
      }
      if (inputDuck) {
        verticalMovement.y = -Constant.SWIM_DOWN_POWER;
      }
    } else {
      // On the ground a small constant speed keeps the controller pressed down. In the air gravity
      // is added each frame to the stored vertical speed.
      if (controller.isGrounded) {
        if (inputJump && GameState.canJump) {
          verticalMovement.y = Constant.JUMP_POWER;
        } else {
          verticalMovement.y = Constant.GROUND_STICKYNESS;
        }
      } else {
        verticalMovement += Physics.gravity * Constant.GRAVITY_MULTIPLIER * Time.deltaTime;
      }
    }

    Move(horizontalMovement + verticalMovement);
    
    if (transform.position.y < -Constant.MAP_BOUND) {
      Spawn();
      consoleHandler.Say(GameState.playerName + " " + GameState.language.GetText("fellOut"));
    }
  }

  void Move(Vector3 translation) {
    if (GameState.canMove && GameState.health > 0) {
      // Only horizontal speed counts toward moving, so falling or flying straight up does not bob
      // the held item.
      moving = Mathf.Sqrt(translation.x * translation.x + translation.z * translation.z) > Constant.MIN_MOVEMENT;
      if (GameState.clip) {
        // In clip mode the transform is moved directly, without the controller's collision.
        // TickleController disables the controller while clip is set.
        transform.position = transform.position + translation * Time.deltaTime;
      } else {
        controller.Move(translation * Time.deltaTime);
      }
    }
  }

  /// <summary>
  /// Redraws the map only when the tile or yaw has changed or a world change was flagged. It
  /// reveals the 3 by 3 block around the player, casts reveal rays across the view, uploads the
  /// texture once with Apply, and moves and rotates the player arrow.
  /// </summary>
  void HandleMap() {
    if ((tileX != lastTileX) ||
        (tileY != lastTileY) ||
        (tileZ != lastTileZ) ||
        (angleY != lastIAngleY) ||
        mapUpdated) {
        BasicReveal(tileX, tileZ, 1, 1);
        RaycastReveal(tileX, tileZ, angleY, Constant.MAX_REVEAL_DISTANCE);
        map.Apply();
        // Adding half a map cell centres the arrow in the player's tile cell instead of at its
        // corner.
        arrow.anchoredPosition = new Vector3((tileX * Constant.UI_MAP_SCALE) + Constant.HALF_UI_MAP_SCALE, (tileZ * Constant.UI_MAP_SCALE) + Constant.HALF_UI_MAP_SCALE, 0f);
        // The yaw is negated because a UI z rotation turns counter-clockwise while a positive yaw
        // turns clockwise seen from above.
        arrow.localEulerAngles = new Vector3(0f, 0f, -iAngleY);
      lastTileX = tileX;
      lastTileY = tileY;
      lastTileZ = tileZ;
      lastIAngleY = iAngleY;
      mapUpdated = false;
    }
  }

  /// <summary>
  /// Reveals every non-zero tile in a (2*rangeX+1) by (2*rangeZ+1) block around (x, z). Zero tiles
  /// are left transparent.
  /// </summary>
  void BasicReveal(int x, int z, int rangeX, int rangeZ) {
    for (int i=-rangeX; i<=rangeX; i++) {
      for (int j=-rangeZ; j<=rangeZ; j++) {
        int newX = x + i;
        int newZ = z + j;
        int tile = worldHandler.GetTile(newX, newZ);
        if (tile > 0) {
          RevealTile(newX, newZ, tile);
        } else if (tile < 0) {
          RevealTile(newX, newZ, tile);
        }
      }
    }
  }

  /// <summary>
  /// Casts one ray per whole degree across ±HALF_REVEAL_FOV around the yaw, stepping one tile at a
  /// time up to range. A positive tile is drawn and stops the ray like a wall. A negative tile is
  /// drawn and the ray continues past it. A zero tile is skipped without being drawn.
  /// </summary>
  void RaycastReveal(int x, int z, float angle, byte range) {    
    for (float i=angle-Constant.HALF_REVEAL_FOV; i<=angle+Constant.HALF_REVEAL_FOV; i++) {
      for (int j=1; j<=range; j++) {
        // Sin is used for x and cos for z because yaw 0 faces +z. Adding 0.5 starts the ray from
        // the centre of the player's tile before the int cast truncates it.
        int newX = (int)(x + 0.5 + Mathf.Sin(i * Mathf.Deg2Rad) * j);
        int newZ = (int)(z + 0.5 + Mathf.Cos(i * Mathf.Deg2Rad) * j);
        int tile = worldHandler.GetTile(newX, newZ);
        if (tile > 0) {
          RevealTile(newX, newZ, tile);
          break;
        } else if (tile < 0) {
          RevealTile(newX, newZ, tile);
        }
      }
    }
  }

  void RevealTile(int x, int z) {
    RevealTile(x, z, worldHandler.GetTile(x, z));
  }

  /// <summary>
  /// Paints the tile's colour into the map texture and marks it revealed. The texture only changes
  /// on screen after the next map.Apply.
  /// </summary>
  void RevealTile(int x, int z, int tile) {
    // Negative or far ray hits are dropped silently.
    if (x >= 0 && x < 64 && z >= 0 && z < 64) {
      map.SetPixel(x, z, TileUtil.GetColourFromTile(tile));
      revealedTiles[x, z] = true;
    }
  }

  /// <summary>
  /// Collects the pickup on the player's own tile. A potion is left on the floor while the player
  /// already holds MAX_POTIONS.
  /// </summary>
  void HandleFeet() {
    if (GameState.canMove && GameState.health > 0) {
      switch(worldHandler.GetTile(tileX, tileZ)) {
        case Constant.TILE_KEY:
          gameHandler.Impulse(1);
          worldHandler.RemoveTile(tileX, tileZ);
          break;
        case Constant.TILE_POTION:
          if(GameState.potions < Constant.MAX_POTIONS) {
            gameHandler.Impulse(2);
            worldHandler.RemoveTile(tileX, tileZ);
          }
          break;
        case Constant.TILE_WAND:
          gameHandler.Impulse(3);
          worldHandler.RemoveTile(tileX, tileZ);
          break;
      }
    }
  }

  void HandleItem() {
    if (GameState.health > 0) {
      // Hides the held item when its stock is empty. Fists and the map are always shown.
      switch (GameState.item) {
        case Constant.ITEM_KEY:
          item.gameObject.SetActive(GameState.keys > 0);
          break;
        case Constant.ITEM_POTION:
          item.gameObject.SetActive(GameState.potions > 0);
          break;
        case Constant.ITEM_WAND:
          item.gameObject.SetActive(GameState.hasWand);
          break;
        default:
          item.gameObject.SetActive(true);
          break;
      }

      // Attacks and item switching only happen while the player can move and the camera is locked.
      if (GameState.canMove && GameState.cameraLocked) {
        if (inputAttack) {
          itemBobAngle = 0f;
          switch (GameState.item) {
            default:
              // Fists
              if (itemFrameTime <= 0) {
                item.texture = itemImages[GameState.item * 2 + 1];
                if (Physics.Raycast(transform.position, transform.forward, out hit, Constant.FIST_DISTANCE)) {
                  EnemyHandler enemy = hit.collider.GetComponentInParent<EnemyHandler>();
                  if (enemy == null) {
                    // Dividing the hit object's local position by the 10-unit tile size gives its
                    // tile, matching UpdateTile.
                    HitTile((int)(hit.transform.localPosition.x / 10f), (int)(hit.transform.localPosition.z / 10f));
                  } else if (enemy.IsAlive()) {
                    enemy.Hurt(Constant.FIST_DAMAGE);
                    PlaySound(Constant.SND_PAUNCH);
                  } else {
                    PlaySound(Constant.SND_SWING); // Corpse
                  }
                } else {
                  PlaySound(Constant.SND_SWING); // Nothing
                }
                itemFrameTime = Constant.FIST_FRAME_TIMEOUT;
              }
              break;
            case Constant.ITEM_KEY:
              if (itemFrameTime <= 0) {
                item.texture = itemImages[GameState.item * 2 + 1];
                if (Physics.Raycast(transform.position, transform.forward, out hit, Constant.FIST_DISTANCE)) {
                  HitTile((int)(hit.transform.localPosition.x / 10f), (int)(hit.transform.localPosition.z / 10f)); 
                }
                itemFrameTime = Constant.KEY_FRAME_TIMEOUT;
              }
              break;
            case Constant.ITEM_POTION:
              // Potion
              if (itemFrameTime <= 0 && GameState.potions > 0 && GameState.health < Constant.MAX_HEALTH) {
                item.texture = itemImages[GameState.item * 2 + 1];
                IncreaseHealth(Constant.POTION_HEALTH);
                gameHandler.Impulse(5);
                PlaySound(Constant.SND_POTION);
                if (GameState.potions <= 0) {
                  GameState.item = Constant.ITEM_FIST;
                }
                itemFrameTime = Constant.POTION_FRAME_TIMEOUT;
              }
              break;
            case Constant.ITEM_WAND:
              // Wand
              if (GameState.hasWand) {
                if (itemFrameTime <= 0) {
                  ShootProjectile();
                  itemFrameTime = Constant.WAND_FRAME_TIMEOUT;
                }
                if (Physics.Raycast(transform.position, transform.forward, out hit, Constant.FIST_DISTANCE)) {
                  HitTile((int)(hit.transform.localPosition.x / 10f), (int)(hit.transform.localPosition.z / 10f));
                }
                item.texture = itemImages[GameState.item * 2 + 1];
              }
              break;
            case Constant.ITEM_MAP:
              if (Physics.Raycast(transform.position, transform.forward, out hit, Constant.FIST_DISTANCE)) {
                HitTile((int)(hit.transform.localPosition.x / 10f), (int)(hit.transform.localPosition.z / 10f));
              }
              break;
          }
        }

        int originalItem = GameState.item;
        // Scrolling up moves to the previous item and scrolling down to the next, clamped to
        // 0..ITEM_MAP. The change-item button wraps from the map back to fists.
        if (inputScroll > 0f) {
          if (GameState.item > 0) {
            GameState.item--;
          }
        } else if (inputScroll < 0) {
          if (GameState.item < Constant.ITEM_MAP) {
            GameState.item++;
          }
        }

        if (inputChangeItem) {
          GameState.item++;
          if (GameState.item > Constant.ITEM_MAP) {
            GameState.item = Constant.ITEM_FIST;
          }
          if (itemLabelShown) {
            itemLabel.SetActive(false);
          }
        }

        if (Input.GetKeyDown(KeyCode.Alpha1)) {
          GameState.item = Constant.ITEM_FIST;
        }

        if (Input.GetKeyDown(KeyCode.Alpha2)) {
          GameState.item = Constant.ITEM_KEY;
        }

        if (Input.GetKeyDown(KeyCode.Alpha3)) {
          GameState.item = Constant.ITEM_POTION;
        }

        if (Input.GetKeyDown(KeyCode.Alpha4)) {
          GameState.item = Constant.ITEM_WAND;
        }

        if (Input.GetKeyDown(KeyCode.Alpha5)) {
          GameState.item = Constant.ITEM_MAP;
        }

        // The HUD icons are refreshed only when the selection changed this frame.
        if (originalItem != GameState.item) {
          TickleItems();
        }

      }
      // Once the cooldown runs out, the idle frame is restored. While it runs, the bob stays at
      // zero.
      if (itemFrameTime > 0f) {
        itemFrameTime -= Time.deltaTime;
        itemBobAngle = 0;
      } else {
        item.texture = itemImages[GameState.item * 2];
      }
    } else if (inputAttack) {
      gameHandler.GiveCommand("reload");
    }
  }

  /// <summary>
  /// Acts on the tile in front of the player. Some cases change the world and set mapUpdated so
  /// that HandleMap redraws, and the rest play a refusal sound, some of them with a prompt.
  /// </summary>
  void HitTile(int x, int z) {
    int tile = worldHandler.GetTile(x, z);
    switch (tile) {
      case Constant.TILE_WOODEN_DOOR:
        if (GameState.item == Constant.ITEM_KEY && GameState.keys > 0) { // Key
          gameHandler.Impulse(4);
          worldHandler.RemoveTile(x, z);
          // The pixel is repainted from the tile now at (x, z), after the door's removal.
          map.SetPixel(x, z, TileUtil.GetColourFromTile(worldHandler.GetTile(x, z)));
          mapUpdated = true;
          PlaySound(Constant.SND_DOOR);
          // The selection drops to fists once the last key is used, and the use frame is shown at
          // once.
          if (GameState.keys <= 0) {
            GameState.item = Constant.ITEM_FIST;
            item.texture = itemImages[GameState.item * 2 + 1];
          }
        } else {
          PlaySound(Constant.SND_NONO);
          gameHandler.GiveCommandSilently("prompt " + GameState.language.GetText("noKeyPrompt"));
        }
        break;
      case Constant.TILE_SWITCH_1_UP:
        PlaySound(Constant.SND_CLICK);
        // A switch replaces itself with its pressed version and opens every metal door of its
        // group. RemoveMapTiles must run before the doors are removed from the world, because it
        // finds their cells by tile value.
        worldHandler.RemoveTile(x, z);
        worldHandler.AddDynamicWall(x, z, Constant.TILE_SWITCH_1_DOWN);
        RemoveMapTiles(Constant.TILE_METAL_DOOR_1);
        worldHandler.RemoveTile(Constant.TILE_METAL_DOOR_1);
        mapUpdated = true;
        break;
      case Constant.TILE_SWITCH_2_UP:
        PlaySound(Constant.SND_CLICK);
        worldHandler.RemoveTile(x, z);
        worldHandler.AddDynamicWall(x, z, Constant.TILE_SWITCH_2_DOWN);
        RemoveMapTiles(Constant.TILE_METAL_DOOR_2);
        worldHandler.RemoveTile(Constant.TILE_METAL_DOOR_2);
        mapUpdated = true;
        break;
      case Constant.TILE_OPEN_DOOR:
      case Constant.TILE_PREVIOUS_LEVEL:
        PlaySound(Constant.SND_NONO);
        gameHandler.GiveCommandSilently("prompt " + GameState.language.GetText("previousLevelPrompt"));
        break;
      case Constant.TILE_NEXT_LEVEL:
        // The level number is raised before the map command is built, so the next level loads and
        // is then saved.
        GameState.levelNumber++;
        gameHandler.GiveCommand("map " + GameState.levelNumber);
        gameHandler.GiveCommand("save");
        break;
      case Constant.TILE_RINA:
        gameHandler.GiveCommandSilently("end");
        break;
      case Constant.TILE_STATUE:
      case Constant.TILE_PUNCHED_STATUE:
        PlaySound(Constant.SND_NONO);
        worldHandler.PunchStatue(x, z);
        break;
      case Constant.TILE_DOPEFISH_WALL:
        PlaySound(Constant.SND_NONO);
        gameHandler.GiveCommandSilently("prompt " + GameState.language.GetText("dopefishPrompt"));
        break;
      default:
        PlaySound(Constant.SND_NONO);
        break;
    }
  }

  /// <summary>
  /// Scans the whole 64 by 64 grid and repaints every cell holding this tile with the tile-0
  /// colour. It does not call Apply.
  /// </summary>
  void RemoveMapTiles(int tile) {    
    // This uses the full 0 to 63 range, as RevealTile does.
    for (int i=0; i<64; i++) {
      for (int j=0; j<64; j++) {
        if (worldHandler.GetTile(i, j) == tile) {
          map.SetPixel(i, j, TileUtil.GetColourFromTile(0));
        }
      }
    }
  }

  /// <summary>
  /// The angle turns at 100 degrees per second, so one full cycle takes 3.6 seconds. x uses twice
  /// the angle of y, tracing a figure-eight around height 3, with x within ±0.5 and y within ±0.25.
  /// </summary>
  void HandleGlow() {
    glowAngle += 100f * Time.deltaTime;
    if (glowAngle > 360) {
      glowAngle -= 360.0f;
    }
    glow.localPosition = new Vector3(Mathf.Sin(glowAngle * 2f * Mathf.Deg2Rad) * 0.5f, 3f + Mathf.Cos(glowAngle * Mathf.Deg2Rad) * 0.25f, 0f);
  }

  void HandleUi() {
    if (GameState.health > 0) {
      if (pickupVignetteAlpha > 0f) {
        // The pickup vignette fades from full in 0.5 seconds (2 per second) and the hurt vignette
        // in 0.2 seconds (5 per second). Setting alpha to 1 in GiveItem or Hurt restarts a fade.
        pickupVignetteAlpha -= 2f * Time.deltaTime;
        pickupVignette.color = new Color(1f, 1f, 1f, pickupVignetteAlpha);
      } else {
        pickupVignetteAlpha = 0f;
        pickupVignette.color = Constant.INVISIBLE_COLOUR;
      }
      if (hurtVignetteAlpha > 0f) {
        hurtVignetteAlpha -= 5f * Time.deltaTime;
        hurtVignette.color = new Color(1f, 1f, 1f, hurtVignetteAlpha);
      } else {
        hurtVignetteAlpha = 0f;
        hurtVignette.color = Constant.INVISIBLE_COLOUR;
      }
      if (GameState.canMove && GameState.health > 0 && moving) {
        item.rectTransform.anchoredPosition = itemRestPosition + new Vector3(0f, Mathf.Sin(itemBobAngle * Mathf.Deg2Rad) * itemBobExtent, 0f);
        // At 1000 degrees per second one bob cycle takes 0.36 seconds. The angle is reset whenever
        // the player stops, so bobbing always starts from the rest position.
        itemBobAngle += 1000f * Time.deltaTime;
        if (itemBobAngle > 360f) {
          itemBobAngle -= 360f;
        }
      } else {
        itemBobAngle = 0f;
        item.rectTransform.anchoredPosition = itemRestPosition;
      }
      // The selector moves one icon width per item index from itemIconsX.
      selectorIcon.anchoredPosition = new Vector3(itemIconsX + GameState.item * itemIconWidth, 0, 0);
      // Saving needs the player alive. Loading with F9 below also works when dead.
      if (inputF5) {
        gameHandler.GiveCommand("save");
      }
    } else {
      // While dead the hurt vignette stays fully shown instead of fading.
      hurtVignette.color = Constant.VISIBLE_COLOUR;
    }
    if (inputF9) {
      gameHandler.GiveCommand("load");
    }
  }

  /// <summary>
  /// Checks only once every PROMPT_CHECK_TIMEOUT seconds, not every frame, whether the player faces
  /// a next-level tile, and prompts if so.
  /// </summary>
  void HandleTimers() {
    if (promptCheckTime > 0f) {
      promptCheckTime -= Time.deltaTime;
    } else {
      if (Physics.Raycast(transform.position, transform.forward, out hit, Constant.FIST_DISTANCE)) {
        int x = (int)(hit.transform.localPosition.x / 10f);
        int z = (int)(hit.transform.localPosition.z / 10f);
        if (worldHandler.GetTile(x, z) == Constant.TILE_NEXT_LEVEL) {
          gameHandler.GiveCommand("prompt " + GameState.language.GetText("nextLevelPrompt"));
        }
      }
      promptCheckTime = Constant.PROMPT_CHECK_TIMEOUT;
    }
  }

  void UpdateTile() {
    // The int cast truncates toward zero. For example, x = 25 gives tile 2, and both -9.9 and 9.9
    // give tile 0.
    tileX = (int)(transform.position.x / 10f);
    tileY = (int)(transform.position.y / 10f);
    tileZ = (int)(transform.position.z / 10f);
  }

  /// <summary>
  /// Reuses the next pooled projectile, placing it at the player's x and z at a fixed height of 5,
  /// facing the player's yaw.
  /// </summary>
  void ShootProjectile() {
    PlaySound(Constant.SND_SHOOT);
    projectiles[projectileIndex].localPosition = new Vector3(transform.position.x, 5f, transform.position.z);
    projectiles[projectileIndex].localEulerAngles = new Vector3(0f, angleY, 0f);
    projectileHandlers[projectileIndex].SetActive(true);
    projectileIndex++;
    if (projectileIndex >= Constant.MAX_PROJECTILES) {
      projectileIndex = 0;
    }
  }

  /// <summary>
  /// Adds health, caps it at MAX_HEALTH and refreshes the health bar.
  /// </summary>
  public void IncreaseHealth(int amount) {
    GameState.health += amount;
    if (GameState.health > Constant.MAX_HEALTH) {
      GameState.health = Constant.MAX_HEALTH;
    }
    TickleHealth();
  }

  /// <summary>
  /// In god mode nothing changes. Otherwise health is clamped at 0, and reaching 0 plays the death
  /// sound instead of the hurt sound.
  /// </summary>
  public void Hurt(int amount) {
    if (!GameState.god) {
      hurtVignetteAlpha = 1f;
      GameState.health -= amount;
      if (GameState.health <= 0) {
        GameState.health = 0;
        PlaySound(Constant.SND_DIE);
      } else {
        PlaySound(Constant.SND_HURT);
      }
      TickleHealth();
    }
  }

  public void GiveItem() {
    // On Android the item label is shown once, for the first pickup on level 1 or lower.
    if (GameState.android && !itemLabelShown && GameState.levelNumber <= 1) {
      itemLabel.SetActive(true);
      itemLabelShown = true;
    }
    pickupVignetteAlpha = 1f;
    PlaySound(Constant.SND_GRAB);
    TickleItems();
  }

  /// <summary>
  /// Heals the player fully and places them at the world's spawn point with its angles. It clears
  /// any carried-over speed and starts a fresh, fully transparent map and an empty revealed grid.
  /// </summary>
  public void Spawn() {
    // The controller is disabled while the transform is set, because an enabled
    // CharacterController can overwrite a direct position change.
    controller.enabled = false;
    GameState.health = Constant.MAX_HEALTH;
    TickleHealth();
    Transform spawnPoint = worldHandler.GetSpawnPoint();
    controller.transform.position = spawnPoint.position;
    transform.position = spawnPoint.position;
    transform.localEulerAngles = spawnPoint.localEulerAngles;
    angleX = spawnPoint.localEulerAngles.x;
    angleY = spawnPoint.localEulerAngles.y;
    iAngleY = (int)angleY;
    angleZ = spawnPoint.localEulerAngles.z;
    horizontalMovement = Vector3.zero;
    verticalMovement = Vector3.zero;
    map = new Texture2D(64, 64, TextureFormat.ARGB32, false);
    for (int i=0; i<64; i++) {
      for (int j=0; j<64; j++) {
        map.SetPixel(i, j, Constant.INVISIBLE_COLOUR);
      }
    }
    map.Apply();
    // The new texture is bound to the map image's material, replacing the previous map.
    itemMap.material.SetTexture("_MainTex", map);
    revealedTiles = new bool[64, 64];
    controller.enabled = true;
  }

  public void PlaySound(int index) {
    sounder.PlayOneShot(prefabStore.sounds[index]);
  }

  /// <summary>
  /// Converts tile coordinates to world space at 10 units per tile plus a half-tile offset, and
  /// heals the player fully.
  /// </summary>
  public void PositionAtTile(Vector3 newTilePosition) {
    controller.enabled = false;
    GameState.health = Constant.MAX_HEALTH;
    TickleHealth();
    controller.transform.position = (newTilePosition * 10f) + Constant.HALF_TILE_OFFSET;
    transform.position = (newTilePosition * 10f) + Constant.HALF_TILE_OFFSET;
    horizontalMovement = Vector3.zero;
    verticalMovement = Vector3.zero;
    controller.enabled = true;
  }
  
  /// <summary>
  /// Moves to an exact world position without changing health, clearing speed so that no fall
  /// carries over.
  /// </summary>
  public void Position(Vector3 newPosition) {
    controller.enabled = false;
    controller.transform.position = newPosition;
    transform.position = newPosition;
    horizontalMovement = Vector3.zero;
    verticalMovement = Vector3.zero;
    controller.enabled = true;
  }

  /// <summary>
  /// Keeps the stored angles in step with the transform, because HandleMovement rebuilds the
  /// rotation from angleY.
  /// </summary>
  public void SetAngles(Vector3 newAngles) {
    angleX = newAngles.x;
    angleY = newAngles.y;
    iAngleY = (int)angleY;
    angleZ = newAngles.z;
    transform.localEulerAngles = newAngles;
  }

  /// <summary>
  /// A dead player uses separate eye offset and roll values.
  /// </summary>
  public Vector3 GetEyePosition() {
    if (GameState.health <= 0) {
      return transform.localPosition + Constant.DEAD_EYE_OFFSET;
    }
    return transform.localPosition + Constant.EYE_OFFSET;
  }

  public Vector3 GetEyeAngles() {
    if (GameState.health <= 0) {
      return new Vector3(angleX, angleY, Constant.DEAD_EYE_ANGLE);
    }
    return new Vector3(angleX, angleY, angleZ);
  }

  public int GetTileX() {
    return tileX;
  }

  public int GetTileY() {
    return tileY;
  }

  public int GetTileZ() {
    return tileZ;
  }

  /// <summary>
  /// Sends every pooled projectile off screen and deactivates it. ShootProjectile's next index is
  /// left unchanged.
  /// </summary>
  public void ClearProjectiles() {
    for (int i=0; i<Constant.MAX_PROJECTILES; i++) {
      projectiles[i].localPosition = Constant.OFF_SCREEN_3D;
      projectileHandlers[i].SetActive(false);
    }
  }

  /// <summary>
  /// Reveals every non-zero tile on the 64 by 64 grid and applies the texture once at the end.
  /// </summary>
  public void RevealMap() {

    for (int i=0; i<64; i++) {
      for (int j=0; j<64; j++) {
        int tile = worldHandler.GetTile(i, j);
        if (tile > 0) {
          RevealTile(i, j, tile);
        } else if (tile < 0) {
          RevealTile(i, j, tile);
        }
      }
    }
    map.Apply();

  }

  /// <summary>
  /// Brings the controller, item icons and health bar in line with GameState, for use after it
  /// changes elsewhere.
  /// </summary>
  public void Tickle() {
    TickleController();
    TickleItems();
    TickleHealth();
  }

  public void TickleController() {
    controller.enabled = !GameState.clip;
  }

  /// <summary>
  /// Shows each inventory icon only when that item is held, writes the counts, and shows the map
  /// image only while the map is selected.
  /// </summary>
  public void TickleItems() {
    keyIcon.SetActive(GameState.keys > 0);
    potionIcon.SetActive(GameState.potions > 0);
    wandIcon.SetActive(GameState.hasWand);
    keyCount.text = "" + GameState.keys;
    potionCount.text = "" + GameState.potions;
    switch (GameState.item) {
      case Constant.ITEM_KEY:
        item.gameObject.SetActive(GameState.keys > 0);
        break;
      case Constant.ITEM_POTION:
        item.gameObject.SetActive(GameState.potions > 0);
        break;
      case Constant.ITEM_WAND:
        item.gameObject.SetActive(GameState.hasWand);
        break;
      default:
        item.gameObject.SetActive(true);
        break;
    }
    itemMap.gameObject.SetActive(GameState.item == Constant.ITEM_MAP);
  }

  public void TickleHealth() {
    // In normal play the bar shifts left by (MAX_HEALTH − health)/100 of healthBarWidth. Its
    // colour fades from green to red, so health 75 gives (0.25, 0.75, 0). God mode instead shows a
    // full bar and 999.
    float coverExtent = (Constant.MAX_HEALTH - GameState.health) / 100f;
    if (GameState.god) {
      healthBar.anchoredPosition = new Vector3(0, 0, 0);
      healthBarImage.color = Constant.GOD_HEALTH_COLOUR;
      healthCount.text = healthCountBackup.text = "999";
    } else {
      healthBar.anchoredPosition = new Vector3(-coverExtent * healthBarWidth, 0, 0);
      healthBarImage.color = new Color(1f - (GameState.health / 100f), GameState.health / 100f, 0, 1);
      healthCount.text = healthCountBackup.text = "" + GameState.health;
    }
    // Below BACKUP_HEALTH the backup text is shown in place of the main count.
    if (GameState.health < Constant.BACKUP_HEALTH) {
      healthCount.gameObject.SetActive(false);
      healthCountBackup.gameObject.SetActive(true);
    } else {
      healthCount.gameObject.SetActive(true);
      healthCountBackup.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Run-length encodes revealedTiles row by row (z outer, x inner) as "state,count," pairs. For
  /// example, if the first 100 cells are hidden and the rest revealed, the result is
  /// "0,100,1,3996,". The 4096 cells cannot reach the run cap, and the last run is written after
  /// the loop.
  /// </summary>
  public string SerialiseMap() {

    string serialisedMap = "";

    bool state = revealedTiles[0,0];
    
    ushort count = 0;

    for (int z=0; z<64; z++) {
      for (int x=0; x<64; x++) {
        if ((revealedTiles[x,z] == state) && (count < (ushort.MaxValue - 1))) {
          count++;
        } else {
          serialisedMap += (state ? 1 : 0) + "," + count + ",";
          state = revealedTiles[x,z];
          count = 1;
        }
      }
    }

    serialisedMap += (state ? 1 : 0) + "," + count + ",";

    return serialisedMap;

  }

  /// <summary>
  /// Rebuilds revealedTiles from SerialiseMap's output, filling cells in the same row order. count
  /// % 64 gives x and count / 64 gives z. The trailing comma leaves an empty last element, which
  /// the Length - 1 bound skips.
  /// </summary>
  public void DeserialiseMap(string serialisedMap) {

    revealedTiles = new bool[64, 64];

    int count = 0;

    string[] split = serialisedMap.Split(',');

    for (int i=0; i<split.Length - 1; i += 2) {

      bool state = split[i].Equals("1");
      ushort value = ushort.Parse(split[i + 1]);

      for (int j=0; j<value; j++) {
        int x = count % 64;
        int z = count / 64;
        revealedTiles[x,z] = state;
        count++;
      }

    }

    UpdateRevealedTiles();

  }

  /// <summary>
  /// Repaints each revealed cell using the tile now in the world at that spot.
  /// </summary>
  void UpdateRevealedTiles() {
    for (int x=0; x<64; x++) {
      for(int z=0; z<64; z++) {
        if (revealedTiles[x,z]) {
          RevealTile(x,z);
        }
      }
    }
  }

  /// <summary>
  /// Selects an item directly, as from a tapped icon, and hides the Android item label if it has
  /// been shown.
  /// </summary>
  public void ClickItem(int item) {
    if (itemLabelShown) {
      itemLabel.SetActive(false);
    }
    GameState.item = item;
    TickleItems();
  }

}
