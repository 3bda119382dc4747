/*
 * Lets the player drag entities to rearrange a defense layout. It draws an overlay marking blocked
 * cells and tints a building's footprint by whether its current spot is valid. StartConfiguring
 * must run first, because it creates the overlay texture that UpdateBlockedArea writes into.
 * ConfigureButtonDown picks an entity on the first press and moves it on each call while the
 * button is held, remembering the last valid spot. ConfigureButtonUp settles the entity and sets
 * edited when its position changed. IsPosValid, FreeSpaceAround and IsFree share the placement
 * rules.
 */
using UnityEngine;

public class MapConfigure : MonoBehaviour
{
	public Color dragOverlayBlocked;
	public Color dragOccupyValid;
	public Color dragOccupyInvalid;
	
	public MeshRenderer dragOverlayRender;
	
	public GameMap map;
	
	private FieldEntity movedEntity;
	
	private Texture2D overlayTexture;
	
	private Pos moveOffset;
	private Pos moveStartPos;
	private Pos lastValidPos;

	public bool edited { get; private set; }
	
	void Start()
	{
		dragOverlayRender.gameObject.SetActive(false);
	}
	
	public void StartConfiguring()
	{
		if (overlayTexture == null)
		{
			overlayTexture = new Texture2D(GameMap.XSIZE, GameMap.YSIZE);
			overlayTexture.anisoLevel = 0;
			overlayTexture.filterMode = FilterMode.Point;
			dragOverlayRender.material.mainTexture = overlayTexture;
		}
		
		edited = false;
		
		UpdateBlockedArea(false);
	}

	private void UpdateBlockedArea(bool isSpawn)
	{
		// Fills one color per pixel in row-major order with x varying fastest, matching SetPixels.
		// Free cells are fully transparent. With vs null no cell is exempted, so the dragged
		// entity's own cells also show as blocked.
		Color[] colors = new Color[overlayTexture.height * overlayTexture.width];
		int count = 0;
		for (int y = 0; y < overlayTexture.height; ++y)
			for (int x = 0; x < overlayTexture.width; ++x)
			{
				colors[count] = IsFree(new Pos(x,y), null, false, isSpawn)? new Color(0f,0f,0f,0f) : dragOverlayBlocked;
				++count;
			}
		overlayTexture.SetPixels(colors);
		overlayTexture.Apply();
	} 
	
	private void UpdateOccupySprite()
	{
		if (movedEntity is Building)
		{
			Building movedBuilding = (Building) movedEntity;
			// Checks the position that UpdatePosWhenMoving has just set.
			movedBuilding.occupySprite.color = IsPosValid(movedEntity, movedEntity.pos) ? dragOccupyValid : dragOccupyInvalid;
		}
	}
	

	public void ConfigureButtonDown()
	{
		Pos pos = map.lastTouchPos;

		// First call of a drag: pick an entity. Later calls while the button is held only move it.
		if (movedEntity == null)
		{
			FieldEntity entity = map.SnapToEntity(pos);
			if (entity != null && entity.CanBeMoved())
			{
				if (NanoMeta.debugLogging)
					Debug.Log("Start dragging target in " + pos);
				// Keeps the grab point: an entity at (10,10) touched at (11,12) gives an offset of
				// (-1,-2), so a later touch at (15,15) places it at (14,13).
				moveOffset = entity.pos - pos;
				moveStartPos = entity.pos;
				entity.StartMoving();
				movedEntity = entity;
				// Resets so that no spot from an earlier drag is reused.
				lastValidPos = Pos.outOfField;

				if (movedEntity is Building)
				{
					Building movedBuilding = (Building) movedEntity;
					movedBuilding.occupyArea.gameObject.SetActive(true);
					UpdateBlockedArea(movedBuilding.IsSpawnPoint());
				}
				else
				{
					UpdateBlockedArea(false);
				}

				dragOverlayRender.gameObject.SetActive(true);
			}
			// Runs on every first press, even when nothing was picked.
			for (int i = 0; i < map.buildings.Length; ++i)
			{
				Building b = map.buildings[i];
				b.SetGraphicAsset();
			}
		}
		
		// Also runs right after a pick, so the entity moves under the touch on that same call.
		if (movedEntity != null)
		{
			Pos newPos = pos + moveOffset;
			movedEntity.UpdatePosWhenMoving(newPos);
			UpdateOccupySprite();
			
			bool valid = IsPosValid(movedEntity, newPos);

			// Only valid spots are remembered, but invalid ones still move the entity on screen.
			if (valid)
			{
				lastValidPos = newPos;
			}
		}
	}
	
	/// <summary>
	/// A cell passes the occupancy test when the map reports it free, when canBeBot is set and a
	/// bot or corpse stands there, or when the entity in it is vs. It then fails only if it is near
	/// the player's home by both measures: LongerRange and SquaredRangeTo both below their limits.
	/// Spawn points use their own pair of limits.
	/// </summary>
	private bool IsFree(Pos pos, FieldEntity vs, bool canBeBot = false, bool forSpawn = false)
	{
		if (!map.IsFree(pos))
		{
			if (!canBeBot || map.CorpseOrBotIn(pos) == null)
			{
				if (vs == null || map.EntityIn(pos) != vs)
				{
					return false;
				}
			}
		}
		if (forSpawn)
		{
			if (map.player.home.pos.LongerRange(pos) < Config.Multiplayer.homeMinDirectSpaceToSpawn)
			{
				if (map.player.home.pos.SquaredRangeTo(pos) < Config.Multiplayer.homeMinSquaredFreeSpaceToSpawn)
				{
					return false;
				}
			}
		}
		else
		{
			if (map.player.home.pos.LongerRange(pos) < Config.Multiplayer.homeMinDirectSpace)
			{
				if (map.player.home.pos.SquaredRangeTo(pos) < Config.Multiplayer.homeMinSquaredFreeSpace)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	public void ConfigureButtonUp()
	{
		if (movedEntity != null)
		{
			if (NanoMeta.debugLogging)
				Debug.Log("Entity move over");

			if (movedEntity is Building)
			{
				Building movedBuilding = (Building) movedEntity;
				movedBuilding.occupyArea.gameObject.SetActive(false);
			}

			// If the final spot is invalid, the entity goes to the last valid spot, or else back
			// to where the drag began.
			if (!IsPosValid(movedEntity, movedEntity.pos))
			{
				if (IsPosValid(movedEntity, lastValidPos))
				{
					movedEntity.UpdatePosWhenMoving(lastValidPos);
				}
				else
				{
					movedEntity.ResetMovingToStart();
				}
			}
			
			if (movedEntity is EnemyHeroDeploy)
			{
				EnemyHeroDeploy deploy = movedEntity as EnemyHeroDeploy;
				// A deploy that reports not Moved is treated as a tap and opens the item popup for
				// it.
				if (!deploy.Moved())
				{
					PickItemPopup.instance.ActivateForConfigure(deploy);
				}
			}

			movedEntity.EndMoving();

			// Only a real change of position marks the layout edited and clears the defense's
			// tested flag.
			if (movedEntity.pos != moveStartPos)
			{
				map.activeDefense.testedAfterMods = false;
				edited = true;
			}
			
			movedEntity = null;
			
			dragOverlayRender.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Scans a rectangle with half-widths spaceNeeded and ySpaceNeeded, widened by extraGap on
	/// every side. The core must be strictly free, while the gap ring may hold bots or corpses.
	/// Example: spaceNeeded 1 and extraGap 1 scan x and y from -2 to 2, which is 25 cells, 9 of
	/// them strict. A negative ySpaceNeeded copies spaceNeeded.
	/// </summary>
	private bool FreeSpaceAround(Pos pos, FieldEntity vs, int spaceNeeded, int ySpaceNeeded = -1, int extraGap = 0, bool isSpawn = false)
	{
		if (ySpaceNeeded < 0)
		{
			ySpaceNeeded = spaceNeeded;
		}
		for (int x = -spaceNeeded - extraGap; x <= spaceNeeded + extraGap; x++)
		{
			for (int y = -ySpaceNeeded - extraGap; y <= ySpaceNeeded + extraGap; y++)
			{
				Pos target = new Pos(pos.x + x, pos.y + y);

				bool canBeBot = x < -spaceNeeded || x > spaceNeeded || y < -ySpaceNeeded || y > ySpaceNeeded;
				if (!IsFree(target, vs, canBeBot, isSpawn))
				{
					return false;
				}
			}
		}

		return true;
	}
	
	public bool IsPosValid(FieldEntity entity, Pos pos)
	{
		// Breakables need only their own cell. A building's size is halved per axis: size 3 gives
		// 1 and scans 3 cells, size 4 gives 2 and scans 5. Hero deploys need a 3 by 3 block with
		// their own bot exempt. Other kinds always pass.
		if (entity is Breakable)
		{
			if (!IsFree(pos, entity))
			{
				return false;
			}
		}
		else if (entity is Building)
		{
			Building b = entity as Building;
			if (!FreeSpaceAround(pos, entity, b.XSize() / 2, b.YSize() / 2, Config.Multiplayer.buildingMinGap, b.IsSpawnPoint()))
			{
				return false;
			}
		}
		else if (entity is EnemyHeroDeploy)
		{
			if (!FreeSpaceAround(pos, (entity as EnemyHeroDeploy).nanoBot, 1))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Sets the same flags as a finished move, for edits made without dragging.
	/// </summary>
	public void MarkEdited()
	{
		map.activeDefense.testedAfterMods = false;
		edited = true;
	}

	/// <summary>
	/// A level-zero model is rejected, as is any type already assigned to a hero deploy.
	/// </summary>
	public bool UsableBotModelForDefense(NanoBotModel model)
	{
		if (model.level == 0)
		{
			return false;
		}
		for (int j = 0; j < map.enemyHeroDeploys.Length; ++j)
		{
			EnemyHeroDeploy deploy = map.enemyHeroDeploys[j];
			if (deploy.botModelType == model.btype)
			{
				return false;
			}
		}
		return true;
	}
}
