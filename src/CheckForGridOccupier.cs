/*
 * Scans every cell of the GameMap grid from this object's position and finds the GridOccupier
 * under each cell centre. Each cell is recorded on its occupier and in an occupancy table, which
 * gizmos use to outline the occupied areas. It also runs in edit mode, and Awake publishes the
 * last awakened instance statically.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CheckForGridOccupier : MonoBehaviour {

	List<GridOccupier> occupiersFound;

	public static CheckForGridOccupier instance;

	bool checking;
	bool[,] occupy;

	void Awake() {
		instance = this;
	}

	public void FindAndMarkOccupiers() {
		if(occupy == null) {
			occupy = new bool[GameMap.XSIZE, GameMap.YSIZE];
		}

		occupiersFound = new List<GridOccupier>();
		for(int i=0; i<GameMap.XSIZE; i++) {
			for(int j=0; j<GameMap.YSIZE; j++) {
				Vector2 probe2d = new Vector2(transform.position.x+i+0.5f, transform.position.y+j+0.5f);
				// A 2D raycast with zero direction tests only the probe point. If it finds no 2D
				// collider, a 3D ray starts 20 units back on z and runs 25 units forward, so 3D
				// colliders are found too.
				RaycastHit2D hit2d = Physics2D.Raycast(probe2d, Vector2.zero);

				GridOccupier occupier = null;
				if(hit2d.collider != null) {
					occupier = hit2d.collider.gameObject.GetComponent<GridOccupier>();
				} else {
					RaycastHit rayhit;
					Vector3 probe3d = new Vector3(transform.position.x+i+0.5f, transform.position.y+j+0.5f, transform.position.z - 20f);
					bool hits = Physics.Raycast(probe3d, Vector3.forward, out rayhit, 25f);
					if(hits) {
						occupier = rayhit.collider.gameObject.GetComponent<GridOccupier>();
					}
				}

				if(occupier != null) {
					// An occupier's earlier positions are cleared only on its first hit in this
					// scan, so cells from previous scans don't pile up.
					if(!occupiersFound.Contains(occupier)) {
						occupier.CleanAllPos();
						occupiersFound.Add(occupier);
					}
					occupier.AddPos(new Pos(i,j));

					occupy[i,j] = true;
				} else {
					occupy[i,j] = false;
				}
			}
		}
	}

	void OnDrawGizmos() {
		if(occupiersFound == null) {
			return;
		}
		Gizmos.color = Color.red;
		for(int k=0; k<occupiersFound.Count; k++) {
			GridOccupier occupier = occupiersFound[k];
			for(int q=0; q<occupier.gridPositions.Count; q++) {
				Pos pos = occupier.gridPositions[q];
				Vector3 pos3 = new Vector3(transform.position.x+pos.x, transform.position.y+pos.y);

				// Each cell edge is drawn only where the neighbouring cell is empty, so only
				// region borders appear; edges on the map boundary are never drawn.
				if(pos.x-1 >= 0) {
					if(!occupy[pos.x-1, pos.y]) {
						Gizmos.DrawLine(pos3, pos3 + Vector3.up);
					}
				}
				
				if(pos.x+1 < GameMap.XSIZE) {
					if(!occupy[pos.x+1, pos.y]) {
						Gizmos.DrawLine(pos3 + Vector3.right, pos3 + Vector3.up + Vector3.right);
					}
				}
				
				if(pos.y-1 >= 0) {
					if(!occupy[pos.x, pos.y-1]) {
						Gizmos.DrawLine(pos3, pos3 + Vector3.right);
					}
				}
				
				if(pos.y+1 < GameMap.YSIZE) {
					if(!occupy[pos.x, pos.y+1]) {
						Gizmos.DrawLine(pos3 + Vector3.up, pos3 + Vector3.up + Vector3.right);
					}
				}
			}
		}

	}

}
