/*
 * Computes a cost-to-reach value for every cell from an origin over a RefGrid's blocked map. Free
 * cells cost one per step, with diagonals scaled by NanoBot.multiplierForDiagonalMove; fragile
 * cells add a small cost and building or unbreakable cells a large one. UpdateRanges resets the
 * grid and relaxes cells in square rings around the origin, repeating sweeps while free cells
 * remain at blocked-level cost. The result stays valid until Reset, and UpdateIfNeeded recomputes
 * it when the RefGrid changed in a later turn or an update was requested.
 */
using UnityEngine;

public class RangeGrid
{
	public static readonly float UNKNOWN = 1000000; // outside range
	/// <summary>
	/// Added for entering a building or unbreakable cell; any range at or above it has passed
	/// through such a cell.
	/// </summary>
	public static readonly float BLOCK = 20000;
	/// <summary>
	/// Start value of a blocked origin. Ranges from INITIAL_BLOCK up to AFTER_INITIAL mark that
	/// origin, and ranges from AFTER_INITIAL up to BLOCK mark cells stepped from it;
	/// UpdateSingleRange prices each band differently.
	/// </summary>
	public static readonly float INITIAL_BLOCK = 10000;
	public static readonly float AFTER_INITIAL = 13000;
	public static readonly float BREAKABLE = 10;
	/// <summary>
	/// Added to a free cell that touches an unbreakable neighbour whose range is at least BLOCK.
	/// </summary>
	public static readonly float EXTRA_FROM_BLOCKED_NEIGHBOUR = 0.7f;

	public Pos origin { get; private set; }
	public int turnGenerated { get; private set; }
	public RefGrid refGrid { get; private set; }

	int maxRange;
	private int xsize;
	private int ysize;
	/// <summary>
	/// Free cells left at BLOCK cost or more in the latest pass; a nonzero count triggers another
	/// pass.
	/// </summary>
	private int nonReachable;
	private bool buildingCheck;

	float[,] range;

	bool needUpdate;
	Pos nextOrigin;

	public RangeGrid(RefGrid refGrid, int maxRange = 0)
	{
		Init (refGrid, maxRange);
	}

	private void Init (RefGrid refGrid, int maxRange)
	{
		this.refGrid = refGrid;
		xsize = GameMap.XSIZE;
		ysize = GameMap.YSIZE;
		range = new float[xsize, ysize];
		// Zero means no custom limit and is stored as ysize; Limited reports whether a smaller
		// value was given.
		this.maxRange = maxRange == 0 ? ysize : maxRange;
		turnGenerated = -1;
	}

	// invalidate
	public void Reset()
	{
		turnGenerated = -1;
	}

	public bool Valid()
	{
		return turnGenerated >= 0;
	}

	public bool Limited()
	{
		return maxRange < ysize;
	}

	public float RangeIn (Pos pos)
	{
		if (! Valid()) return UNKNOWN;
		return range[pos.x, pos.y];
	}

	// true iff updated
	public bool UpdateIfNeeded (int turn, int turnRefgridUpdated)
	{
		// Recomputes when an update was requested, or when the grid is valid but older than the
		// RefGrid's change. An invalid grid with no request stays invalid. The origin used is
		// nextOrigin, which UpdateRanges also sets, so without a request the last origin is
		// repeated.
		if (needUpdate || (Valid() && turnGenerated < turnRefgridUpdated)) {
			UpdateRanges (turn, nextOrigin);
			needUpdate = false;
			return true;
		}
		return false;
	}

	public void RequestUpdate (Pos newOrigin)
	{
		needUpdate = true;
		nextOrigin = newOrigin;
	}

	// returns number of free positions not reached
	public int UpdateRanges (int turn, Pos origin, bool reallyCheck = false)
	{
		this.origin = origin;
		nextOrigin = origin;

		for (int x=0; x<xsize; x++) {
			for (int y=0; y<ysize; y++) {
				range [x, y] = UNKNOWN;
			}
		}

		byte originBlockType = refGrid.blocked [origin.x, origin.y];
		// A blocked origin starts at INITIAL_BLOCK rather than 0, so steps out of it follow the
		// initial-node rules.
		range[origin.x, origin.y] = originBlockType == RefGrid.UNBREAKABLE || originBlockType == RefGrid.BUILDING ? INITIAL_BLOCK : (float) 0;
		nonReachable = 0;

		int r;
		// Forward passes visit rings 1 to maxRange - 1; the reverse pass starts at maxRange.
		for (r=1; r<maxRange; r++) {
			SweepBox(r, false);
		}

		if (nonReachable > 0) {
			// bots on the way blocked some positions away from origin -> repeat in reverse
			nonReachable = 0;
			for (r=maxRange; r>0; r--) {
				SweepBox(r, true);
			}

			// Later passes run only while cells stay unreached: another forward pass, then, with
			// reallyCheck, a pass going outward by ring but walking each side from its ends
			// inward, logging any cells still unreached.
			if (nonReachable > 0) {
				nonReachable = 0;
				for (r=1; r<maxRange; r++) {
					SweepBox(r, false);
				}

				if (nonReachable > 0 && reallyCheck) {
					nonReachable = 0;
					for (r=1; r<maxRange; r++) {
						SweepBox(r, true);
					}

					if (nonReachable > 0) {
						PrintNotReached();
					}
				}
			}
		}

		// The grid is marked valid for this turn even when free cells stay unreached; their count
		// is returned.
		turnGenerated = turn;
		needUpdate = false;

		return nonReachable;
	}

	private void PrintNotReached()
	{
		// debug
		for (int x=0; x<xsize; x++) {
			for (int y=0; y<ysize; y++) {
				byte blockType = refGrid.blocked [x, y];
				if (blockType == RefGrid.FREE) {
					if (range[x, y] >= BLOCK) {
						Debug.Log ("Non-reachable empty in " + x + "," + y);
					}
				}
			}
		}
	}

	/// <summary>
	/// Visits the square ring at distance r one side at a time (+x, +y, -x, -y), so corner cells
	/// are visited twice. A side whose centre lies off the map is skipped; for example, with origin
	/// x = 0 the -x side is never walked.
	/// </summary>
	private void SweepBox (int r, bool reversed)
	{
		if (origin.x + r < xsize) {
			UpdateRangeOfRowSection (r, 0, 0, 1, reversed);
		}
		if (origin.y + r < ysize) {
			UpdateRangeOfRowSection (0, r, -1, 0, reversed);
		}
		if (origin.x - r >= 0) {
			UpdateRangeOfRowSection (-r, 0, 0, -1, reversed);
		}
		if (origin.y - r >= 0) {
			UpdateRangeOfRowSection (0, -r, 1, 0, reversed);
		}
	}

	private void UpdateRangeOfRowSection (int dx, int dy, int sx, int sy, bool reversed)
	{
		int x = origin.x + dx;
		int y = origin.y + dy;
		// Walks a side from its centre outward in pairs, or when reversed from both ends inward.
		// For example, r = 2 forward visits offsets 0, +1, -1, +2, -2.
		int max = Mathf.Max (Mathf.Abs (dx), Mathf.Abs (dy));
		int d = reversed ? max : 0;
		while ((!reversed && d <= max) || (reversed && d >= 0)) {
			UpdateSingleRange (x + sx * d, y + sy * d);
			if (d > 0) {
				UpdateSingleRange (x - sx * d, y - sy * d);
			}
			if (reversed) {
				d--;
			} else {
				d++;
			}
		}
	}

	private void UpdateSingleRange (int x, int y)
	{
		if (x < 0 || x >= xsize || y < 0 || y >= ysize) {
			// outside map
			return;
		}

		byte blockType = refGrid.blocked [x, y];
		bool hasBlockedNeighbour = false;
		float rangeHere = range [x, y];
		float cellCost = 0;

		if (blockType == RefGrid.UNBREAKABLE || blockType == RefGrid.BUILDING) {
			cellCost = BLOCK;
		} else if (blockType == RefGrid.FRAGILE) {
			cellCost = BREAKABLE;
		}

		for (int iy = -1; iy <= 1; iy++) {
			for (int ix=-1; ix <= 1; ix++) {
				if (ix != 0 || iy != 0) {
					int x2 = x + ix;
					int y2 = y + iy;
					if (x2 < 0 || x2 >= xsize || y2 < 0 || y2 >= ysize) {
						// outside map
						continue;
					}
					// Unvisited neighbours offer no path; a cell whose neighbours are all
					// unvisited keeps UNKNOWN.
					if (range [x2, y2] == UNKNOWN) {
						continue;
					}
					float pathLength = ix != 0 && iy != 0 ? NanoBot.multiplierForDiagonalMove : 1;
					float prevRange = range[x2, y2];
					if (!hasBlockedNeighbour) {
						hasBlockedNeighbour = refGrid.blocked [x2, y2] == RefGrid.UNBREAKABLE && prevRange >= BLOCK;
					}
					float newRange;
					// Ordinary ranges, below INITIAL_BLOCK or at least BLOCK, just add the step
					// and cell cost; for example, a free cell from a neighbour at 3 gets 4.
					if (prevRange >= BLOCK || prevRange < INITIAL_BLOCK) {
						newRange = prevRange + pathLength + cellCost;
					} else if (prevRange >= AFTER_INITIAL) {
						// node after initial
						if (cellCost == BLOCK) {
							newRange = prevRange + pathLength + BLOCK - AFTER_INITIAL;
						} else {
							newRange = prevRange + pathLength + cellCost - AFTER_INITIAL;
						}
					} else {
						// initial node
						if (cellCost == RangeGrid.BLOCK) {
							newRange = prevRange + pathLength * 5;
						} else {
							newRange = prevRange + pathLength + AFTER_INITIAL - INITIAL_BLOCK + cellCost;
						}
					}
					if (newRange < rangeHere) {
						rangeHere = newRange;
					}
				}
			}
		}

		// Counted before the neighbour penalty is added.
		if (blockType == RefGrid.FREE && rangeHere >= BLOCK) {
			nonReachable ++;
		}

		if (blockType == RefGrid.FREE && hasBlockedNeighbour) {
			rangeHere += EXTRA_FROM_BLOCKED_NEIGHBOUR;
		}

		range[x, y] = rangeHere;
	}
}
