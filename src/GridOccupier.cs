/*
 * Holds the grid cells an object covers; the list starts null, so CleanAllPos must run before
 * AddPos.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridOccupier : MonoBehaviour {
	
	public List<Pos> gridPositions { get; private set; }

	public void AddPos(Pos pos) {
		gridPositions.Add(pos);
	}

	public void CleanAllPos() {
		gridPositions = new List<Pos>();
	}
}
