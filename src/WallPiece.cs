/*
 * A wall entity whose cells come from its GridOccupier. Awake records its cell and sets its sprite
 * depth; Init(no) registers it as a blocker and marks those cells occupied, or none if no scan has
 * run.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(GridOccupier))]
public class WallPiece : FieldEntity {

	Pos originalPos;

	void Awake() {
		Init();
	}

	void Init() {
		originalPos = MapRoot.ToPos(transform);
		SetSpriteDepth(originalPos.y);
	}

	public Pos[] GetGridPositions() {
		GridOccupier go = GetComponent<GridOccupier>();
		if(go.gridPositions != null) {
			return go.gridPositions.ToArray();
		}
		return new Pos[0];
	}

	public void Init(int no) {
		DoInit(Entity.blocker, no, originalPos, 0, false);
		map.MarkWallOccupy(this, GetGridPositions());
	}
}
