/*
 * Turns a map texture into a playable 64 by 64 tile level and holds that level's state. LoadMap
 * calls DestroyMap, which destroys spawned objects and resets the tile, entity and enemy tables;
 * BuildMap then decodes each pixel into a tile code, spawns doors, windows, props and enemies as
 * separate objects, merges the exposed faces of plain walls into one mesh and places the spawn
 * point. During play, Update runs timers for an ambient sound and for hiding piled-up dead
 * enemies. Removed tiles and enemy states are written to and read back from ';'-separated strings.
 * The enemies list exists only after the first DestroyMap, so a map must be loaded before culling
 * runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class WorldHandler : MonoBehaviour
{
	/// <summary>
	/// Map textures indexed by map number; BuildMap samples pixels (0..63, 0..63) from each with
	/// GetPixel, which needs the texture to be readable.
	/// </summary>
	[SerializeField]
	public Texture2D[] maps;

	/// <summary>
	/// Tile coordinates found by BuildMap; an entrance of -1 means the map has none, which leaves
	/// the spawn facing rotation 0.
	/// </summary>
	private int spawnX = 0;
	private int spawnZ = 0;
	private int entranceX = -1;
	private int entranceZ = -1;

	/// <summary>
	/// Number of quads queued for the wall mesh; each quad owns four consecutive vertices, so quad
	/// n's indices start at n * 4. BuildMesh resets it.
	/// </summary>
	private int wallFaceCount = 0;
	/// <summary>
	/// Running id handed to each spawned enemy; DestroyMap resets it, so ids count from 0 on each
	/// map.
	/// </summary>
	private int enemyIndex = 0;
	/// <summary>
	/// Position in enemies of the one enemy the next cull pass examines.
	/// </summary>
	private int testEnemyIndex = 0;
	/// <summary>
	/// Tile codes indexed [x, z] from pixel (x, z): positive codes are walls or wall-like objects,
	/// 0 is empty, and negatives above TILE_OUTSIDE_MAP are props and enemies, as BuildMap branches
	/// on them.
	/// </summary>
	private int[,] tiles;
	private List<int> newWallTriangles;

	private float eerieTime = 0.0f;
	private float enemyCleanupTime = 0.0f;
	/// <summary>
	/// Save record of removed tiles as "x,z;" entries in removal order, for example "3,7;12,40;".
	/// </summary>
	private string removedTiles;
	private List<Vector2> newWallUvs;
	private List<Vector3> newWallVertices;
	private GameObject ceiling;
	private GameObject floorStone;
	private GameObject floorCarpet;
	/// <summary>
	/// Spawned object per tile, or null for plain mesh walls and empty cells; RemoveTile destroys
	/// these and enemy saving is keyed on them.
	/// </summary>
	private GameObject[,] mapEntities;

	private Transform spawnPoint;

	private List<EnemyHandler> enemies;

	private Mesh wallMesh;
	private MeshFilter wallMeshFilter;
	private MeshCollider wallMeshCollider;

	private AudioSource sounder;

	private PrefabStore prefabStore;
	private GameHandler gameHandler;
	private PlayerHandler playerHandler;
	private ConsoleHandler consoleHandler;

	/// <summary>
	/// Finds scene objects by name, so each must exist and be active when Start runs or Find
	/// returns null and later calls throw.
	/// </summary>
	private void Start()
	{
		spawnPoint = GameObject.Find("SpawnPoint").transform;
		ceiling = GameObject.Find("Ceiling");
		floorStone = GameObject.Find("FloorStone");
		floorCarpet = GameObject.Find("FloorCarpet");
		wallMeshFilter = GetComponent<MeshFilter>();
		// Reading mesh rather than sharedMesh gives this renderer its own mesh instance, which
		// BuildMesh overwrites on every load.
		wallMesh = wallMeshFilter.mesh;
		wallMeshCollider = GetComponent<MeshCollider>();
		sounder = GetComponent<AudioSource>();
		prefabStore = GameObject.Find("PrefabStore").GetComponent<PrefabStore>();
		gameHandler = GameObject.Find("GameHandler").GetComponent<GameHandler>();
		playerHandler = GameObject.Find("PlayerHandler").GetComponent<PlayerHandler>();
		consoleHandler = GameObject.Find("ConsoleHandler").GetComponent<ConsoleHandler>();
		tiles = new int[64, 64];
		mapEntities = new GameObject[64, 64];
		newWallTriangles = new List<int>();
		newWallUvs = new List<Vector2>();
		newWallVertices = new List<Vector3>();
		removedTiles = "";
	}

	private void Update()
	{
		if(GameState.gameState == Constant.STATE_GAME && GameState.runGame)
		{
			HandleTimers();
		}
	}

	/// <summary>
	/// Runs only in the game state while the game runs. The ambient check fires once per
	/// EERIE_TIMEOUT; culling examines one enemy per ENEMY_CLEANUP_TIMEOUT and returns early while
	/// waiting.
	/// </summary>
	private void HandleTimers()
	{
		if(eerieTime > 0.0f)
		{
			eerieTime -= Time.deltaTime;
		}
		else
		{
			// The integer Range excludes its maximum, so values run 0 to 24 and the sound plays
			// with a 1 in 25 chance per check.
			if(UnityEngine.Random.Range(0, 25) == 0)
			{
				PlaySound(Constant.SND_EERIE);
			}
			eerieTime = Constant.EERIE_TIMEOUT;
		}
		if(GameState.cullEnemies)
		{
			if(enemyCleanupTime > 0.0f)
			{
				enemyCleanupTime -= Time.deltaTime;
				return;
			}
			// Clamped first because the list is replaced on each map load and may now be shorter
			// than the stored index.
			if(testEnemyIndex >= enemies.Count)
			{
				testEnemyIndex = 0;
			}
			EnemyHandler enemyA = enemies.Count > 0 ? enemies[testEnemyIndex] : null;
			int i = 0;
			// A dead enemy is hidden only when another dead one that is still shown lies within 1.5
			// units on every axis, so at least one body of a pile stays visible.
			if(enemyA != null && !enemyA.IsAlive())
			{
				// Example with three dead bodies in one spot: checking A finds B shown and close,
				// so A is hidden; checking B ignores the hidden A but finds C, so B is hidden;
				// checking C finds only hidden bodies, so C stays. The counter i keeps enemyA from
				// matching itself.
				foreach(EnemyHandler enemyB in enemies)
				{
					if(i != testEnemyIndex && enemyB != null && !enemyB.IsAlive() && enemyB.gameObject.activeSelf && IsEnemyClose(enemyA, enemyB))
					{
						enemyA.gameObject.SetActive(false);
					}
					i++;
				}
			}
			// Advance and wrap so the next pass examines the next enemy in turn.
			testEnemyIndex++;
			if(testEnemyIndex >= enemies.Count)
			{
				testEnemyIndex = 0;
			}
			enemyCleanupTime = Constant.ENEMY_CLEANUP_TIMEOUT;
		}
	}

	/// <summary>
	/// Box test with strict bounds, not a radial distance: both enemies must be within
	/// MIN_ENEMY_DISTANCE on x, y and z at once. With the 1.5 noted above, (0,0,0) and (1.4,0,1.4)
	/// count as close though about 1.98 apart, while a gap of exactly 1.5 on any axis does not.
	/// </summary>
	private bool IsEnemyClose(EnemyHandler enemyA, EnemyHandler enemyB)
	{
		Transform a = enemyA.transform;
		Transform b = enemyB.transform;
		return a.position.x > b.position.x - Constant.MIN_ENEMY_DISTANCE &&
			a.position.x < b.position.x + Constant.MIN_ENEMY_DISTANCE &&
			a.position.y > b.position.y - Constant.MIN_ENEMY_DISTANCE &&
			a.position.y < b.position.y + Constant.MIN_ENEMY_DISTANCE &&
			a.position.z > b.position.z - Constant.MIN_ENEMY_DISTANCE &&
			a.position.z < b.position.z + Constant.MIN_ENEMY_DISTANCE;
	}

	/// <summary>
	/// PlayOneShot lets several sounds overlap on the one AudioSource; index selects from
	/// prefabStore.sounds.
	/// </summary>
	public void PlaySound(int index)
	{
		sounder.PlayOneShot(prefabStore.sounds[index]);
	}

	/// <summary>
	/// GameState.target is false for the whole teardown and rebuild. A null entry in maps leaves an
	/// empty level, since DestroyMap has already run.
	/// </summary>
	public void LoadMap(int mapNumber)
	{
		GameState.target = false;
		DestroyMap();
		Texture2D bitmap = maps[mapNumber];
		if(bitmap != null)
		{
			BuildMap(bitmap, mapNumber);
		}
		GameState.target = true;
	}

	private void BuildMap(Texture2D bitmap, int mapNumber)
	{
		spawnX = spawnZ = 0;
		entranceX = entranceZ = -1;
		// First pass decodes every tile before any geometry is built, because AddStaticWall reads
		// neighbouring tiles. With several spawn or entrance tiles, the last one scanned, highest
		// x and then highest z, wins.
		for(int x = 0; x < 64; x++)
		{
			for(int z = 0; z < 64; z++)
			{
				Color32 pixel = bitmap.GetPixel(x, z);
				// GetPixel's Color is converted to Color32 bytes and packed as 0xFFRRGGBB with
				// alpha forced opaque; pure red (255, 0, 0) packs to 0xFFFF0000 before lookup.
				tiles[x, z] = TileUtil.GetTileFromColour(0xFF000000u | (uint) pixel.r << 16 | (uint) pixel.g << 8 | (uint) pixel.b);
				if(tiles[x, z] == Constant.TILE_SPAWN)
				{
					spawnX = x;
					spawnZ = z;
				}
				if(tiles[x, z] == Constant.TILE_PREVIOUS_LEVEL)
				{
					entranceX = x;
					entranceZ = z;
				}
			}
		}
		for(int x = 0; x < 64; x++)
		{
			for(int z = 0; z < 64; z++)
			{
				int tile = tiles[x, z];
				if(tile > 0)
				{
					switch(tile)
					{
						// These tiles become separate objects registered in mapEntities, so
						// RemoveTile can destroy each one on its own.
						case Constant.TILE_WOODEN_DOOR:
						case Constant.TILE_METAL_DOOR_1:
						case Constant.TILE_SWITCH_1_UP:
						case Constant.TILE_SWITCH_1_DOWN:
						case Constant.TILE_METAL_DOOR_2:
						case Constant.TILE_SWITCH_2_UP:
						case Constant.TILE_SWITCH_2_DOWN:
						case Constant.TILE_NEXT_LEVEL:
						case Constant.TILE_PREVIOUS_LEVEL:
						case Constant.TILE_STATUE_WALL:
						case Constant.TILE_DOPEFISH_WALL:
						{
							AddDynamicWall(x, z, tile);
							break;
						}
						case Constant.TILE_OPEN_DOOR:
						{
							GameObject obj = Instantiate(prefabStore.prefabs[Constant.GO_ENTRANCE], transform);
							obj.transform.position = new Vector3(x * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE, Constant.HALF_TILE_SIZE, z * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE);
							mapEntities[x, z] = obj;
							break;
						}
						case Constant.TILE_WINDOW_WALL:
						{
							GameObject obj = Instantiate(prefabStore.prefabs[Constant.GO_WINDOW], transform);
							obj.transform.position = new Vector3(x * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE, Constant.HALF_TILE_SIZE, z * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE);
							mapEntities[x, z] = obj;
							break;
						}
						// Every other positive tile is merged into the shared wall mesh and gets
						// no mapEntities entry, so RemoveTile(x, z) leaves it in place.
						default:
						{
							AddStaticWall(x, z);
							break;
						}
					}
				}
				else if(tile < 0 && tile > Constant.TILE_OUTSIDE_MAP)
				{
					// Negative codes above TILE_SPAWN become props and those at or below TILE_BAT
					// become enemies; a negative code in neither range spawns nothing here.
					if(tile > Constant.TILE_SPAWN)
					{
						GameObject obj = Instantiate(prefabStore.prefabs[Constant.GO_OBJECT], transform);
						obj.transform.position = new Vector3(x * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE, Constant.HALF_TILE_SIZE, z * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE);
						Vector2 uv = TileUtil.GetTileUv(tile);
						// Offsetting the texture selects the sheet cell; renderer.material gives
						// this object its own material copy, so the offset stays on this prop.
						obj.GetComponentInChildren<MeshRenderer>().material.SetTextureOffset("_MainTex", uv);
						switch(tile)
						{
							// These props keep their BoxCollider; every other prop has its
							// collider disabled.
							case Constant.TILE_PILLAR:
							case Constant.TILE_RINA:
							case Constant.TILE_SLIME:
							case Constant.TILE_CAULDRON:
							case Constant.TILE_STATUE:
							{
								break;
							}
							default:
							{
								obj.GetComponent<BoxCollider>().enabled = false;
								break;
							}
						}
						mapEntities[x, z] = obj;
					}
					else if(tile <= Constant.TILE_BAT)
					{
						// Enemies are recorded both in enemies, for culling, and in mapEntities at
						// their spawn tile, which stays their save key after they move.
						GameObject obj = Instantiate(prefabStore.prefabs[Constant.GO_ENEMY], transform);
						obj.transform.position = new Vector3(x * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE, Constant.HALF_TILE_SIZE, z * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE);
						EnemyHandler enemy = obj.GetComponent<EnemyHandler>();
						enemy.Initialise(tile, prefabStore, gameHandler, playerHandler, enemyIndex);
						enemies.Add(enemy);
						mapEntities[x, z] = obj;
						enemyIndex++;
					}
				}
			}
		}
		// All static wall faces were queued during the pass and are uploaded together in one mesh
		// build.
		BuildMesh();
		ceiling.SetActive(true);
		// Carpet floor only on positive multiples of CARPET_MOD, so map 0 is stone; only one floor
		// is turned on, since DestroyMap turned both off.
		if(mapNumber > 0 && mapNumber % Constant.CARPET_MOD == 0)
		{
			floorCarpet.SetActive(true);
		}
		else
		{
			floorStone.SetActive(true);
		}
		// Faces the spawn away from the entrance tile: entrance at smaller x gives 90, larger x
		// 270, larger z 180, smaller z 0. Example: entrance (4, 10) and spawn (5, 10) give 90. x
		// is compared before z, so a diagonal entrance uses x alone.
		int rotation = 0;
		if(entranceX > -1 && entranceZ > -1)
		{
			if(entranceX < spawnX)
			{
				rotation = 90;
			}
			else if(entranceX > spawnX)
			{
				rotation = 270;
			}
			else if(entranceZ > spawnZ)
			{
				rotation = 180;
			}
			else if(entranceZ < spawnZ)
			{
				rotation = 0;
			}
		}
		spawnPoint.position = new Vector3(spawnX * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE, Constant.PLAYER_STAND_HEIGHT, spawnZ * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE);
		spawnPoint.localEulerAngles = new Vector3(0, rotation, 0);
		playerHandler.Spawn();
	}

	/// <summary>
	/// Queues a 10-unit square face on each side of the wall cell whose neighbour is not solid, so
	/// faces between two solid tiles are never built; north is +z and east is +x. Corners are
	/// listed in an order that appears clockwise from the open neighbour, Unity's front-face
	/// winding, so each face shows only from outside. Off-grid neighbours read as -1 through
	/// GetTile.
	/// </summary>
	public void AddStaticWall(int i, int k)
	{
		int tile = GetTile(i, k);
		int north = GetTile(i, k + 1);
		int south = GetTile(i, k - 1);
		int east = GetTile(i + 1, k);
		int west = GetTile(i - 1, k);
		if(!TileUtil.TileIsSolid(north))
		{
			newWallVertices.Add(new Vector3(i * 10.0f, 0.0f, k * 10.0f + 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f + 10.0f, 0.0f, k * 10.0f + 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f + 10.0f, 10.0f, k * 10.0f + 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f, 10.0f, k * 10.0f + 10.0f));
			AddWallQuad(tile);
		}
		if(!TileUtil.TileIsSolid(south))
		{
			newWallVertices.Add(new Vector3(i * 10.0f + 10.0f, 0.0f, k * 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f, 0.0f, k * 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f, 10.0f, k * 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f + 10.0f, 10.0f, k * 10.0f));
			AddWallQuad(tile);
		}
		if(!TileUtil.TileIsSolid(east))
		{
			newWallVertices.Add(new Vector3(i * 10.0f + 10.0f, 0.0f, k * 10.0f + 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f + 10.0f, 0.0f, k * 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f + 10.0f, 10.0f, k * 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f + 10.0f, 10.0f, k * 10.0f + 10.0f));
			AddWallQuad(tile);
		}
		if(!TileUtil.TileIsSolid(west))
		{
			newWallVertices.Add(new Vector3(i * 10.0f, 0.0f, k * 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f, 0.0f, k * 10.0f + 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f, 10.0f, k * 10.0f + 10.0f));
			newWallVertices.Add(new Vector3(i * 10.0f, 10.0f, k * 10.0f));
			AddWallQuad(tile);
		}
	}

	/// <summary>
	/// Triangulates the last four queued vertices as (0,1,2) and (0,2,3), offset by wallFaceCount *
	/// 4, so callers must add exactly four vertices before each call. UVs are in whole sheet cells,
	/// not 0 to 1: tile t maps to column t % TILES_ACROSS_SHEET and row t / TILES_ACROSS_SHEET, so
	/// with 8 across, tile 11 spans u 3..4 and v 1..2.
	/// </summary>
	private void AddWallQuad(int tile)
	{
		newWallTriangles.Add(wallFaceCount * 4);
		newWallTriangles.Add(wallFaceCount * 4 + 1);
		newWallTriangles.Add(wallFaceCount * 4 + 2);
		newWallTriangles.Add(wallFaceCount * 4);
		newWallTriangles.Add(wallFaceCount * 4 + 2);
		newWallTriangles.Add(wallFaceCount * 4 + 3);
		int u = tile % Constant.TILES_ACROSS_SHEET;
		int v = tile / Constant.TILES_ACROSS_SHEET;
		newWallUvs.Add(new Vector2(u + 1, v));
		newWallUvs.Add(new Vector2(u, v));
		newWallUvs.Add(new Vector2(u, v + 1));
		newWallUvs.Add(new Vector2(u + 1, v + 1));
		wallFaceCount++;
	}

	/// <summary>
	/// Spawns a standalone wall centred on the tile, textured by sheet offset and registered in
	/// mapEntities so RemoveTile can destroy it.
	/// </summary>
	public void AddDynamicWall(int x, int z, int type)
	{
		GameObject wall = Instantiate(prefabStore.prefabs[Constant.GO_WALL], transform);
		wall.transform.position = new Vector3(x * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE, Constant.HALF_TILE_SIZE, z * Constant.TILE_SIZE + Constant.HALF_TILE_SIZE);
		Vector2 uv = TileUtil.GetTileUv(type);
		wall.GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", uv);
		mapEntities[x, z] = wall;
	}

	/// <summary>
	/// Clear comes first so the new vertex array is not checked against old triangle indices.
	/// Setting sharedMesh to null before reassigning the same mesh makes the collider rebuild from
	/// the new geometry. The queues and face count are then emptied for the next map.
	/// </summary>
	private void BuildMesh()
	{
		wallMesh.Clear();
		wallMesh.vertices = newWallVertices.ToArray();
		wallMesh.uv = newWallUvs.ToArray();
		wallMesh.triangles = newWallTriangles.ToArray();
		wallMesh.RecalculateNormals();
		wallMeshCollider.sharedMesh = null;
		wallMeshCollider.sharedMesh = wallMesh;
		newWallVertices.Clear();
		newWallUvs.Clear();
		newWallTriangles.Clear();
		wallFaceCount = 0;
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, but the tables are replaced at once, so
	/// lookups see an empty level immediately. Plain walls stay in the mesh until the next
	/// BuildMesh.
	/// </summary>
	public void DestroyMap()
	{
		ceiling.SetActive(false);
		floorStone.SetActive(false);
		floorCarpet.SetActive(false);
		for(int x = 0; x < 64; x++)
		{
			for(int z = 0; z < 64; z++)
			{
				if(mapEntities[x, z] != null)
				{
					Destroy(mapEntities[x, z]);
				}
			}
		}
		tiles = new int[64, 64];
		mapEntities = new GameObject[64, 64];
		enemies = new List<EnemyHandler>();
		removedTiles = "";
		enemyIndex = 0;
		spawnPoint.position = Vector3.zero;
		playerHandler.PositionAtTile(Vector3.zero);
		playerHandler.ClearProjectiles();
	}

	public Transform GetSpawnPoint()
	{
		return spawnPoint;
	}

	/// <summary>
	/// Coordinates outside the grid read as -1, so edge neighbour checks need no bounds checks of
	/// their own.
	/// </summary>
	public int GetTile(int x, int z)
	{
		if(x >= 0 && x < 64 && z >= 0 && z < 64)
		{
			return tiles[x, z];
		}
		return -1;
	}

	/// <summary>
	/// Only tiles with a spawned object are removed; plain mesh walls and empty cells are ignored
	/// and not recorded. The tile becomes 0 and its coordinate is appended to removedTiles.
	/// </summary>
	public void RemoveTile(int x, int z)
	{
		if(x >= 0 && x < 64 && z >= 0 && z < 64 && mapEntities[x, z] != null)
		{
			tiles[x, z] = 0;
			removedTiles += x + "," + z + ";";
			Destroy(mapEntities[x, z]);
		}
	}

	/// <summary>
	/// Scans the whole grid and clears every tile of the given type, recording each coordinate in
	/// removedTiles.
	/// </summary>
	public void RemoveTile(int type)
	{
		for(int i = 0; i < 64; i++)
		{
			for(int k = 0; k < 64; k++)
			{
				if(tiles[i, k] == type)
				{
					tiles[i, k] = 0;
					removedTiles += i + "," + k + ";";
					Destroy(mapEntities[i, k]);
				}
			}
		}
	}

	/// <summary>
	/// Marks the statue at (x, z) as punched, then scans the grid; once no TILE_STATUE remains,
	/// every TILE_STATUE_WALL is removed. x and z must lie within 0 to 63, and the punched statue
	/// keeps its spawned object.
	/// </summary>
	public void PunchStatue(int x, int z)
	{
		tiles[x, z] = Constant.TILE_PUNCHED_STATUE;
		bool statuesPresent = false;
		for(int i = 0; i < 64; i++)
		{
			for(int k = 0; k < 64; k++)
			{
				if(tiles[i, k] == Constant.TILE_STATUE)
				{
					statuesPresent = true;
				}
			}
		}
		if(!statuesPresent)
		{
			RemoveTile(Constant.TILE_STATUE_WALL);
		}
	}

	/// <summary>
	/// Writes one "tileX,tileZ:posX,posY,posZ,agro,health;" entry per enemy, keyed by spawn tile,
	/// for example "5,9:55.2,4,95,1,3;". Floats use the invariant culture so a comma decimal
	/// separator cannot clash with the comma field separator; health is read back with int.Parse.
	/// </summary>
	public string SerialiseEnemies()
	{
		string serialisedEnemies = "";
		for(int i = 0; i < 64; i++)
		{
			for(int k = 0; k < 64; k++)
			{
				if(mapEntities[i, k] != null)
				{
					EnemyHandler enemy = mapEntities[i, k].GetComponent<EnemyHandler>();
					if(enemy != null)
					{
						string serialisedEnemy = i + "," + k + ":" + enemy.transform.position.x.ToString(CultureInfo.InvariantCulture) + "," + enemy.transform.position.y.ToString(CultureInfo.InvariantCulture) + "," + enemy.transform.position.z.ToString(CultureInfo.InvariantCulture) + "," + (enemy.IsAgrod() ? 1 : 0) + "," + enemy.GetHealth() + ";";
						serialisedEnemies += serialisedEnemy;
					}
				}
			}
		}
		return serialisedEnemies;
	}

	/// <summary>
	/// Requires the same map to be loaded first; positions are read in the invariant culture, as
	/// serialising wrote them.
	/// </summary>
	public void DeserialiseEnemies(string serialisedEnemies)
	{
		// Empty pieces, such as the one after the trailing ';', are skipped. Each key must be a
		// tile holding an enemy in the loaded map, since mapEntities is read without a null check;
		// an agro field of "1" means true.
		string[] serialisedTiles = serialisedEnemies.Split(';');
		foreach(string serialisedTile in serialisedTiles)
		{
			if(serialisedTile == null || serialisedTile.Length == 0)
			{
				continue;
			}
			string[] val = serialisedTile.Split(':');
			string[] position = val[0].Split(',');
			int x = int.Parse(position[0]);
			int z = int.Parse(position[1]);
			EnemyHandler enemy = mapEntities[x, z].GetComponent<EnemyHandler>();
			string[] attributes = val[1].Split(',');
			Vector3 location = new Vector3(float.Parse(attributes[0], CultureInfo.InvariantCulture), float.Parse(attributes[1], CultureInfo.InvariantCulture), float.Parse(attributes[2], CultureInfo.InvariantCulture));
			enemy.transform.position = location;
			enemy.SetAgrod(attributes[3].Equals("1"));
			enemy.SetHealth(int.Parse(attributes[4]));
		}
	}

	public string GetRemovedTiles()
	{
		return removedTiles;
	}

	/// <summary>
	/// Replays the removals in their saved order; each RemoveTile call appends again, so the record
	/// rebuilds itself for the loaded map.
	/// </summary>
	public void DeserialiseRemovedTiles(string serialisedRemovedTiles)
	{
		string[] serialisedTiles = serialisedRemovedTiles.Split(';');
		foreach(string serialisedTile in serialisedTiles)
		{
			if(serialisedTile == null || serialisedTile.Length == 0)
			{
				continue;
			}
			string[] position = serialisedTile.Split(',');
			int x = int.Parse(position[0]);
			int z = int.Parse(position[1]);
			// Read before RemoveTile, which sets the tile to 0.
			int tile = GetTile(x, z);
			RemoveTile(x, z);
			// A removed switch was flipped: PlayerHandler.HitTile put the flipped switch, one type
			// up, in its place.
			if(tile == Constant.TILE_SWITCH_1_UP || tile == Constant.TILE_SWITCH_2_UP)
			{
				AddDynamicWall(x, z, tile + 1);
			}
		}
	}
}
