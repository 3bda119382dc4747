/*
 * Holds the shared state of an object on the game map: its kind, grid position, maximum and
 * remaining hit points, and whether it counts as an enemy. DoInit fills this state, takes the map
 * and audio from NanoMainLoop and places the object, while Clear marks it empty and hides it. A
 * move runs StartMoving, then any number of UpdatePosWhenMoving calls, then EndMoving, with
 * ResetMovingToStart available to return to the saved start. Each of these steps redraws the
 * object through SetGraphics.
 */
using UnityEngine;

public class FieldEntity : MonoBehaviour {
	public Entity type { get; protected set; }
	public int no { get; protected set; }
	public Pos pos { get; protected set; }
	public int body { get; protected set; }
	public float hpLeft { get; protected set; }
	public bool isEnemy { get; protected set; }

	protected bool configureMoving;
	protected Pos movingStartPos;

	protected GameMap map;

	private SpriteRenderer[] sprites;

	protected NanoAudio nanoAudio;

	protected bool relatedToMapRoot;

	protected void DoInit(Entity type, int no, Pos pos, int body, bool forceGridPos = true) {
		map = NanoMainLoop.instance.map;
		this.type = type;
		// Only the three player kinds are friendly; every other type, including none, counts as
		// enemy.
		isEnemy = type != Entity.playerBot && type != Entity.playerDestroyed && type != Entity.playerBuilding;
		this.no = no;
		this.pos = pos;
		this.body = body;
		// Health starts full, so Damaged stays false until hpLeft drops below body.
		hpLeft = body;
		SetGraphics(forceGridPos);
		configureMoving = false;
		nanoAudio = NanoMainLoop.instance.nanoAudio;
	}

	public virtual void Clear() {
		map = NanoMainLoop.instance.map;
		type = Entity.none;
		this.gameObject.SetActive(false);
	}

	public bool Damaged() {
		return hpLeft < body;
	}

	public float DamageValue() {
		// Example: 30 of 40 hit points left gives 0.75.
		return hpLeft / body;
	}

	public virtual bool CanBeMoved() {
		return false;
	}

	public virtual void StartMoving() {
		configureMoving = true;
		// Saved so ResetMovingToStart can return here.
		movingStartPos = pos;
		SetGraphics(true);
	}

	public virtual void UpdatePosWhenMoving(Pos pos) {
		this.pos = pos;
		SetGraphics(true);
	}

	public virtual void ResetMovingToStart() {
		UpdatePosWhenMoving(movingStartPos);
	}

	public virtual void EndMoving() {
		configureMoving = false;
		SetGraphics(true);
	}

	private int currentDepth;

	public void SetGraphics(bool forcePosition) {
		if (type == Entity.none) {
			this.gameObject.SetActive(false);
		} else {
			this.gameObject.SetActive(true);
			if (forcePosition) {
				// Setting 1 forces the next SetSpriteDepth call to reapply orders, because 1000 -
				// y*10 never equals 1 for an integer y.
				currentDepth = 1;
				if (relatedToMapRoot) {
					// Map-root entities are placed in world space by offsetting from the map
					// objects root; others use local position under their parent.
					this.transform.position = new Vector3(pos.x, pos.y, 0) + map.mapRoot.mapObjectsRoot.position;
				} else {
					this.transform.localPosition = new Vector3(pos.x, pos.y, 0);
				}
			}
			SetMaterial();
		}
	}

	protected void SetSpriteDepth(int y) {
		// The child sprite list is gathered on the first call and then cached.
		if (sprites == null) {
			sprites = this.gameObject.GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < sprites.Length; i++) {
				if (sprites[i].sortingLayerName != "bgcanvas" && sprites[i].sortingLayerName != "foreground") {
					sprites[i].sortingLayerName = "fieldEntity";
				}
			}
		}
		// Each row is 10 sort-order units, and lower rows (smaller y) sort higher so they draw in
		// front. Example: y=3 gives 1000-30 = 970, and y=2 gives 980.
		int depth = 1000 - y * 10;
		if (depth != currentDepth) {
			for (int i = 0; i < sprites.Length; i++) {
				// Children destroyed after caching compare equal to null in Unity and are skipped.
				if (sprites[i] != null) {
					// The last digit of the existing order is kept as the sprite's own layer
					// within the entity. Example: order 975 with depth 980 becomes 5+980 = 985. This
					// relies on orders staying non-negative.
					sprites[i].sortingOrder = sprites[i].sortingOrder % 10 + depth;
				}
			}
			currentDepth = depth;
		}
	}

	/// <summary>
	/// Called by SetGraphics each time the entity is shown.
	/// </summary>
	protected virtual void SetMaterial() {
	}
}
