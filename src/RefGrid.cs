/*
 * Keeps one block-type byte per map cell, either free, fragile, building or unbreakable, plus the
 * turn of the last change. RangeGrid compares that turn with its own to decide when its ranges are
 * stale. ReserveBox and SetBlocked write cells, and AnyBlocked tests a box around a position for
 * hard blocks or the map edge.
 */
using UnityEngine;

public class RefGrid
{
	public static readonly byte FREE = 0;
	public static readonly byte FRAGILE = 1;
	public static readonly byte BUILDING = 6;
	public static readonly byte UNBREAKABLE = 7;

	private int xsize;
	private int ysize;

	public byte[,] blocked { get; private set; }

	public int turnModified { get; private set; }

	public RefGrid()
	{
		xsize = GameMap.XSIZE;
		ysize = GameMap.YSIZE;
		blocked = new byte[xsize, ysize];
	}
		
	public void Clear()
	{
		for (int x=0; x<xsize; x++) {
			for (int y=0; y<ysize; y++) {
				blocked[x, y] = FREE;
			}
		}
		// A cleared grid reports turn 0, so no valid RangeGrid counts as older than it.
		turnModified = 0;
	}

	public void ReserveBox (int turn, int ox, int oy, int xs, int ys, byte blockType)
	{
		bool modified = false;
		for (int ix=0; ix<xs; ix++) {
			for (int iy=0; iy<ys; iy++) {
				int x = ox + ix;
				int y = oy + iy;
				// Off-map cells are skipped, and only cells that actually change count, so
				// reserving the same box again leaves turnModified unchanged.
				if (x >= 0 && x < xsize && y >= 0 && y < ysize && blocked [x, y] != blockType) {
					blocked [x, y] = blockType;
					modified = true;
				}
			}
		}
		if (modified) {
			turnModified = turn;
		}
	}

	public void SetBlocked(int turn, Pos pos, byte blockType, bool guaranteedToBeOnMap = false)
	{
		// Unlike ReserveBox, this stamps turnModified even when the cell already had this value.
		if (guaranteedToBeOnMap || pos.x >= 0 && pos.x < xsize && pos.y >= 0 && pos.y < ysize) {
			blocked[pos.x, pos.y] = blockType;
			turnModified = turn;
		}
	}

	public bool AnyBlocked (Pos pos, int maxX, int maxY)
	{
		for (int iy=-maxY; iy<=maxY; iy++) {
			for (int ix=-maxX; ix<=maxX; ix++) {
				int x = pos.x + ix;
				int y = pos.y + iy;
				// Cells beyond the map edge count as blocked; fragile cells do not. For example,
				// maxX = maxY = 1 checks the 3 by 3 box around pos.
				if (x < 0 || x >= xsize || y < 0 || y >= ysize || blocked [x, y] == UNBREAKABLE || blocked [x, y] == BUILDING) {
					return true;
				}
			}
		}
		return false;
	}
}
