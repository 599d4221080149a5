/*
 * Holds the board's cell objects in a fixed Rows × Columns array and answers the game's board
 * queries. GetMatches collects the cells around a given cell that IsSameType accepts.
 * GetMatchesWithMax tries neighbour types that would give an empty cell such a match, and
 * GetItemHasFoodorGold lists the cells that pay out. Every query reads each cell's ItemScript, so
 * every slot must be filled before any query runs.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ItemArray {
	/// <summary>
	/// Indexed [row, column]; an index out of range throws from the array itself.
	/// </summary>
	private GameObject[,] items = new GameObject[Data.Rows, Data.Columns];

	public GameObject this [int row, int column] {
		get {
			return items [row, column];
		}
		set {
			items [row, column] = value;
		}
	}

	/// <summary>
	/// Lists every cell whose level is 3 or more, scanning rows, then columns.
	/// </summary>
	public List<GameObject> GetItemHasFoodorGold () {
		List<GameObject> goes = new List<GameObject> ();
		for (int x = 0; x < Data.Rows; x++) {
			for (int y = 0; y < Data.Columns; y++) {
				if (items [x, y].GetComponent<ItemScript> ().Level > 2) {
					goes.Add (items [x, y]);
				}
			}
		}
		return goes;
	}

	/// <summary>
	/// Tries neighbour types for the empty cell go, highest neighbour level first. It writes each
	/// wood or stone neighbour's type and level into go and keeps the first that gives GetMatches
	/// more than one cell. For example, with a level 2 stone at Row - 1 and a level 1 wood at
	/// Column - 1, the level 2 stone is tried first. When nothing matches, go's type goes back to
	/// Empty and null is returned; the last level tried stays in go.
	/// </summary>
	public List<GameObject> GetMatchesWithMax (GameObject go) {
		List<GameObject> goes = new List<GameObject> ();
		ItemScript goScript = go.GetComponent<ItemScript> ();
		// Up to four orthogonal neighbours, fewer at the edges; a corner cell has two.
		if (goScript.Row > 0)
			goes.Add (items [goScript.Row - 1, goScript.Column]);
		if (goScript.Row < Data.Rows - 1)
			goes.Add (items [goScript.Row + 1, goScript.Column]);
		if (goScript.Column > 0)
			goes.Add (items [goScript.Row, goScript.Column - 1]);
		if (goScript.Column < Data.Columns - 1)
			goes.Add (items [goScript.Row, goScript.Column + 1]);
		goes = goes.OrderByDescending (x => x.GetComponent<ItemScript> ().Level).ToList ();
		foreach (GameObject temp in goes) {
			if (temp.GetComponent<ItemScript> ().Type == Data.Types.Wood || temp.GetComponent<ItemScript> ().Type == Data.Types.Stone) {
				go.GetComponent<ItemScript> ().Type = temp.GetComponent<ItemScript> ().Type;
				go.GetComponent<ItemScript> ().Level = temp.GetComponent<ItemScript> ().Level;
				List<GameObject> tempResult = GetMatches (go);
				if (tempResult.Count > 1) {
					return tempResult;
				} else {
					go.GetComponent<ItemScript> ().Type = Data.Types.Empty;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Collects the cells IsSameType accepts against go: each matching orthogonal neighbour, the
	/// cell two steps beyond it, and the diagonals beside it. When the cell above matches, the up
	/// block takes both upper diagonals, and the left and right blocks add an upper diagonal only
	/// when isAddUp is false, so the up block and the left or right block do not both add the same
	/// diagonal. go itself never enters the list.
	/// </summary>
	public List<GameObject> GetMatches (GameObject go) {
		List<GameObject> goes = new List<GameObject> ();
		ItemScript goScript = go.GetComponent<ItemScript> ();

		// False when that direction's neighbour is off the board or does not match.
		bool isAddDown = true, 
			isAddUp = true;


		#region up
		if (goScript.Row > 0 && items [goScript.Row - 1, goScript.Column].GetComponent<ItemScript> ().IsSameType (goScript)) {
			goes.Add (items [goScript.Row - 1, goScript.Column]);
			if (goScript.Row > 1 && items [goScript.Row - 2, goScript.Column].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row - 2, goScript.Column]);
			}
			if (goScript.Column > 0 && items [goScript.Row - 1, goScript.Column - 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row - 1, goScript.Column - 1]);
			}
			if (goScript.Column < Data.Columns - 1 && items [goScript.Row - 1, goScript.Column + 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row - 1, goScript.Column + 1]);
			}
		} else {
			isAddUp = false;
		}
		#endregion

		#region down
		if (goScript.Row < Data.Rows - 1 && items [goScript.Row + 1, goScript.Column].GetComponent<ItemScript> ().IsSameType (goScript)) {
			goes.Add (items [goScript.Row + 1, goScript.Column]);
			if (goScript.Row < Data.Rows - 2 && items [goScript.Row + 2, goScript.Column].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row + 2, goScript.Column]);
			}
			if (goScript.Column > 0 && items [goScript.Row + 1, goScript.Column - 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row + 1, goScript.Column - 1]);
			}
			if (goScript.Column < Data.Columns - 1 && items [goScript.Row + 1, goScript.Column + 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row + 1, goScript.Column + 1]);
			}
		} else {
			isAddDown = false;
		}
		#endregion

		#region left
		if (goScript.Column > 0 && items [goScript.Row, goScript.Column - 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
			goes.Add (items [goScript.Row, goScript.Column - 1]);
			if (goScript.Column > 1 && items [goScript.Row, goScript.Column - 2].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row, goScript.Column - 2]);
			}
			if (!isAddUp && goScript.Row > 0 && items [goScript.Row - 1, goScript.Column - 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row - 1, goScript.Column - 1]);
			}
			if (!isAddDown && goScript.Row < Data.Rows - 1 && items [goScript.Row + 1, goScript.Column - 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row + 1, goScript.Column - 1]);
			}
		}
		#endregion
		#region right
		if (goScript.Column < Data.Columns - 1 && items [goScript.Row, goScript.Column + 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
			goes.Add (items [goScript.Row, goScript.Column + 1]);
			if (goScript.Column < Data.Columns - 2 && items [goScript.Row, goScript.Column + 2].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row, goScript.Column + 2]);
			}
			if (!isAddUp && goScript.Row > 0 && items [goScript.Row - 1, goScript.Column + 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row - 1, goScript.Column + 1]);
			}
			if (!isAddDown && goScript.Row < Data.Rows - 1 && items [goScript.Row + 1, goScript.Column + 1].GetComponent<ItemScript> ().IsSameType (goScript)) {
				goes.Add (items [goScript.Row + 1, goScript.Column + 1]);
			}
		}
		#endregion
		return goes;
	}
}
