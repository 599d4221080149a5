/*
 * Item and Maps are the shapes LitJson reads and writes for a saved slot: the totals plus one Item
 * per cell. DataStorage keeps string values in PlayerPrefs and saves them to disk on each put.
 */
using UnityEngine;
using System.Collections.Generic;

public class Item {
	public int row { get; set; }
	public int colum { get; set; }
	public int type { get; set; }
	public int level { get; set; }
}

public class Maps {
	public int gold { get; set; }
	public int food { get; set; }
	public int score { get; set; }
	public int move { get; set; }
	public List<Item> items { get; set; }
}

public class DataStorage {
	public static void put (string key, string values) {
		PlayerPrefs.SetString (key, values);
		PlayerPrefs.Save ();
	}

	public static string get (string key) {
		return PlayerPrefs.GetString (key);
	}

	public static bool exist (string key) {
		return PlayerPrefs.HasKey (key);
	}
}
