/*
 * Runs the 6×6 merge board: the player drops a piece from one of two slots onto a cell, and
 * neighbours that match it merge into it and raise its level. Each move also pays coin or food
 * from high-level cells. Start picks a save slot and either rebuilds the board from saved JSON or
 * fills it randomly, then fills both slots. UpCell takes each move through scoring, CheckResult,
 * the slot refill and the game-over check. UIManager holds the displayed totals and returns them
 * into gold and food, and curSave names the storage key used for saving, loading and screenshots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using LitJson;

public class BroadGame : MonoBehaviour {
	/// <summary>
	/// Set in Start; a second instance destroys its own GameObject rather than replacing this one.
	/// </summary>
	public static BroadGame instance = null;
	// Use grid and item for the broad.
	// The position of grid is (0, 0, 0), item(-2, -2), each row + 0.8, each column + 0.8
	public GameObject grid, item;
	public GameObject itemClick, itemSlotLeft, itemSlotRight;
	public GameObject coin, fruit;
	public List<Sprite> itemSpriteTrees,itemSpriteStone, itemSpriteItem;
	public AudioClip music;
	public AudioClip[] sound;
	public GameObject rewardPopup;
	public GameObject rewardFailPopup;
	/// <summary>
	/// Board cells indexed [row, column]; replaced whole by InitItemsAndSwapn and LoadGame, and
	/// read by every board scan.
	/// </summary>
	private ItemArray items;
	/// <summary>
	/// Storage key of the active slot, such as Save1; stays empty when no slot number was stored.
	/// </summary>
	private string curSave = string.Empty;
	/// <summary>
	/// Score and Move are counted here, while food and gold hold the totals UIManager returns after
	/// each update.
	/// </summary>
	internal int Score, Move, food, gold, pointMove;
	/// <summary>
	/// Hold only the most recently spawned coin and fruit, since each spawn overwrites them.
	/// </summary>
	private GameObject goCoint, goFruit;
	private bool checkGameover;

	private void Awake () {
		// The scene depends on an object named Sound; without it the Menu scene is loaded and no
		// music starts.
		if (GameObject.Find ("Sound") == null) {
			Application.LoadLevel ("Menu");
		} else {
			SoundManager.instance.PlayMusic (music);
		}
	}

	private void Start () {
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy (gameObject);
		}

		// The Save key holds the chosen slot number. A slot whose HasSaveN value is Yes is
		// restored, and any other slot gets a fresh random board under the same key.
		if (DataStorage.exist ("Save")) {
			switch (int.Parse (DataStorage.get ("Save"))) {
			case 0:
				if (DataStorage.exist ("HasSave0") && DataStorage.get ("HasSave0").Equals ("Yes")) {
					curSave = "Save0";
					LoadGame ();
				} else {
					InitItemsAndSwapn ();
					curSave = "Save0";
				}
				break;
			case 1:
				if (DataStorage.exist ("HasSave1") && DataStorage.get ("HasSave1").Equals ("Yes")) {
					curSave = "Save1";
					LoadGame ();
				} else {
					InitItemsAndSwapn ();
					curSave = "Save1";
				}
				break;
			case 2:
				if (DataStorage.exist ("HasSave2") && DataStorage.get ("HasSave2").Equals ("Yes")) {
					curSave = "Save2";
					LoadGame ();
				} else {
					InitItemsAndSwapn ();
					curSave = "Save2";
				}
				break;
			}
		}else {
			// No slot chosen leaves curSave empty, so SaveGame and NoSaveGame write under that
			// value.
			InitItemsAndSwapn ();
		}
		// Both slots get a new piece whether the board was loaded or generated.
		InitItemLeftRight ();
	}

	public void InitItemLeftRight () {
		AddItem (itemSlotLeft);
		AddItem (itemSlotRight);
	}

	/// <summary>
	/// Handles dropping the slot piece onto the cell. A rejected drop returns the piece to its
	/// slot with BackToBegin and changes nothing else.
	/// </summary>
	public void UpCell (GameObject cell, GameObject item) {
		// In this helper mode an Other piece is not placed: its level picks a tool that acts on an
		// existing cell.
		if (gameObject.GetComponent<UIManager> ().helpMagicOrcs) {
			if (item.GetComponent<SlotScript> ().type == Data.Types.Other) {
				switch (item.GetComponent<SlotScript> ().level) {
				// Level 0 clears a stone or wood cell outright, with no score and no move counted.
				case 0:
					if (cell.GetComponent<ItemScript> ().Type == Data.Types.Stone || cell.GetComponent<ItemScript> ().Type == Data.Types.Wood) {
						cell.GetComponent<ItemScript> ().Type = Data.Types.Empty;
						cell.GetComponent<SpriteRenderer> ().sprite = null;
						item.SetActive (false);
						StartCoroutine (ResetItemLeftRight (item));
					} else {
						item.GetComponent<SlotScript> ().BackToBegin ();
					}
					break;
				// Level 1 turns stone into wood or wood into stone at the same level, then scores,
				// checks merges and counts a move like a normal placement.
				case 1:
					if (cell.GetComponent<ItemScript> ().Type == Data.Types.Empty || cell.GetComponent<ItemScript> ().Type == Data.Types.Other || cell.GetComponent<ItemScript> ().Type == Data.Types.Item) {
						item.GetComponent<SlotScript> ().BackToBegin ();
					} else {
						if (cell.GetComponent<ItemScript> ().Type == Data.Types.Stone) {
							cell.GetComponent<ItemScript> ().Type = Data.Types.Wood;
							cell.GetComponent<SpriteRenderer> ().sprite = SetSprite (cell.GetComponent<ItemScript> ().Type, cell.GetComponent<ItemScript> ().Level);
						} else if (cell.GetComponent<ItemScript> ().Type == Data.Types.Wood) {
							cell.GetComponent<ItemScript> ().Type = Data.Types.Stone;
							cell.GetComponent<SpriteRenderer> ().sprite = SetSprite (cell.GetComponent<ItemScript> ().Type, cell.GetComponent<ItemScript> ().Level);
						}
						item.SetActive (false);
						AddItemPoint (cell);
						CheckResult (cell);
						StartCoroutine (ResetItemLeftRight (item));
						AddMovesPoint ();
					}
					break;
				case 2:
					// GetMatchesWithMax already writes the chosen type and level into the cell, so only
					// the sprite is set here before scoring.
					if (cell.GetComponent<ItemScript> ().Type == Data.Types.Empty) {
						List<GameObject> goes = items.GetMatchesWithMax(cell);
						if(goes != null) {
							cell.GetComponent<SpriteRenderer> ().sprite = SetSprite (cell.GetComponent<ItemScript> ().Type, cell.GetComponent<ItemScript> ().Level);
							item.SetActive (false);
							AddItemPoint (cell);
							CheckResult (cell);
							StartCoroutine (ResetItemLeftRight (item));
							AddMovesPoint ();
						}else {
							item.GetComponent<SlotScript> ().BackToBegin ();
						}
					}else{
						item.GetComponent<SlotScript> ().BackToBegin ();
					}
					break;
				}
			}
		} else {
			// A normal piece goes only on an empty cell, and the cell copies the slot's type and
			// level.
			if (cell.GetComponent<ItemScript> ().Type == Data.Types.Empty) {
				cell.GetComponent<ItemScript> ().Type = item.GetComponent<SlotScript> ().type;
				cell.GetComponent<ItemScript> ().Level = item.GetComponent<SlotScript> ().level;
				cell.GetComponent<SpriteRenderer> ().sprite = SetSprite (cell.GetComponent<ItemScript> ().Type, cell.GetComponent<ItemScript> ().Level);
				item.SetActive (false);
				AddItemPoint (cell);
				CheckResult (cell);
				StartCoroutine (ResetItemLeftRight (item));
				AddMovesPoint ();
			} else {
				item.GetComponent<SlotScript> ().BackToBegin ();
			}
		}
		// Runs after every drop, accepted or not, so the game ends as soon as the last empty cell
		// is filled.
		if (CheckGameOver ()) {
			gameObject.GetComponent<UIManager> ().HasGameOver ();

		}
	}

	/// <summary>
	/// The cell's ItemScript gives the points; the UI receives only this increment while Score
	/// keeps the running total.
	/// </summary>
	private void AddItemPoint (GameObject go) {
		int tempScore = go.GetComponent<ItemScript> ().AddItemText ();
		gameObject.GetComponent<UIManager> ().UpdateScore (tempScore);
		Score += tempScore;
	}

	/// <summary>
	/// Each accepted drop counts one move and starts a payout pass over the whole board.
	/// </summary>
	private void AddMovesPoint () {
		Move++;
		gameObject.GetComponent<UIManager> ().UpdateMove (Move);

		StartCoroutine (CheckFoodAndCoin ());
	}

	/// <summary>
	/// Pays out from every cell above level 2: stone gives coins, wood gives fruit. Each payout
	/// flies a copy to its counter and waits 1.5 s before updating the UI, so payouts land one
	/// after another; with three such cells the last lands 4.5 s after the move.
	/// </summary>
	private IEnumerator CheckFoodAndCoin () {
		List<GameObject> goes = items.GetItemHasFoodorGold ();
		foreach (GameObject go in goes) {
			if (go.GetComponent<ItemScript> ().Type == Data.Types.Stone) {
				goCoint = Instantiate (coin);
				goCoint.SetActive (true);
				goCoint.transform.localPosition = go.transform.position;
				iTween.ScaleTo (goCoint, iTween.Hash ("x", 1f, "y", 1f, "delay", 0f, "time", 0.5f));
				iTween.MoveTo (goCoint, iTween.Hash ("position", new Vector3 (-1.884f, 3.79f, -0.1f), "delay", 0f, "easetype", iTween.EaseType.linear, "time", 1.5f));
				iTween.ScaleTo (goCoint, iTween.Hash ("x", .5f, "y", .5f, "delay", 1.6f, "time", 0.8f));
				Destroy (goCoint, 2f);
				int coinNumber = go.GetComponent<ItemScript> ().AddCoinOrWood ();
				yield return new WaitForSeconds (1.5f);
				gold = gameObject.GetComponent<UIManager> ().UpdateCoin (coinNumber);
			} else if (go.GetComponent<ItemScript> ().Type == Data.Types.Wood) {
				goFruit = Instantiate (fruit);
				goFruit.SetActive (true);
				goFruit.transform.localPosition = go.transform.position;
				iTween.ScaleTo (goFruit, iTween.Hash ("x", 1f, "y", 1f, "delay", 0f, "time", 0.3f));
				iTween.MoveTo (goFruit, iTween.Hash ("position", new Vector3 (-0.926f, 3.59f, -0.1f), "delay", 0f, "easetype", iTween.EaseType.linear, "time", 1.5f));
				iTween.ScaleTo (goFruit, iTween.Hash ("x", .5f, "y", .5f, "delay", 1.2f, "time", 0.8f));
				goFruit.transform.localPosition = go.transform.position;
				Destroy (goFruit, 2f);
				int fruitNumber = go.GetComponent<ItemScript> ().AddCoinOrWood ();
				yield return new WaitForSeconds (1.5f);
				food = gameObject.GetComponent<UIManager> ().UpdateFood (fruitNumber);
			}
		}
	}

	/// <summary>
	/// Shows the reward popup when the video ad is loaded and the failure popup otherwise; an
	/// exception is swallowed and leaves both popups as they were.
	/// </summary>
	public void showRewardPopup () {
		try {
			if(AdvertisementManager.instance.rewardBasedVideoAd.IsLoaded()) {
				rewardFailPopup.SetActive(false);
				rewardPopup.SetActive(true);
			} else {
				rewardFailPopup.SetActive(true);
				rewardPopup.SetActive(false);
			}
		}catch(Exception) {
		}
	}

	public void eventButtonYesReward () {
		AdvertisementManager.instance.rewardBasedVideoAd.Show ();
	}

	/// <summary>
	/// gold takes the total UIManager returns after adding 100.
	/// </summary>
	public void addMoreCoinFromGift () {
		gold = gameObject.GetComponent<UIManager> ().UpdateCoin (100);

	}

	/// <summary>
	/// Acts only on the latest coin, because each spawn replaces goCoint.
	/// </summary>
	void CoinNotActive () {
		goCoint.SetActive (false);
	}

	void FruitNotActive () {
		goFruit.SetActive (false);
	}

	/// <summary>
	/// A count above 1 means at least two matching cells besides go, so three or more pieces merge.
	/// </summary>
	private void CheckResult (GameObject go) {
		List<GameObject> tempResult = items.GetMatches (go);
		if (tempResult.Count > 1) {
			StartCoroutine (MoveAnimation (tempResult, go));
		}
	}

	/// <summary>
	/// After 0.2 s, empties each matched cell and flies a copy of its sprite into the target. It
	/// then scores the merge by the match count and raises the target one level. It ends by calling
	/// CheckResult on the target, so a raised piece that now matches its neighbours merges again,
	/// chaining until no match is left.
	/// </summary>
	private IEnumerator MoveAnimation (List<GameObject> result, GameObject target) {
		yield return new WaitForSeconds (0.2f);
		foreach (GameObject e in result) {
			SoundManager.instance.PlaySingle (sound[1]);
			Sprite temp = e.GetComponent<SpriteRenderer> ().sprite;
			e.GetComponent<SpriteRenderer> ().sprite = null;
			e.GetComponent<ItemScript> ().Type = Data.Types.Empty;
			GameObject tempItem = Instantiate (item, e.transform.position, Quaternion.identity);
			tempItem.GetComponent<SpriteRenderer> ().sprite = temp;
			iTween.MoveTo (tempItem, target.transform.position, 1.0f);
			iTween.ScaleTo (tempItem, iTween.Hash ("x", 0.1f, "y", 0.1f, "delay", 0.2f, "time", 0.8f));
			Destroy (tempItem, 1.1f);
		}
		int tempScore = target.GetComponent<ItemScript> ().AddItemText (result.Count);
		gameObject.GetComponent<UIManager> ().UpdateScore (tempScore);
		Score += tempScore;
		// Level is used directly as the sprite index, so each sprite list needs an entry for every
		// level a chain can reach.
		target.GetComponent<ItemScript> ().Level++;
		// Any type other than wood takes its sprite from the stone list.
		if (target.GetComponent<ItemScript> ().Type == Data.Types.Wood) {
			target.GetComponent<SpriteRenderer> ().sprite = itemSpriteTrees [target.GetComponent<ItemScript> ().Level];
		} else {
			target.GetComponent<SpriteRenderer> ().sprite = itemSpriteStone [target.GetComponent<ItemScript> ().Level];
		}

		iTween.ScaleFrom (target, iTween.Hash ("x", 0.2f, "y", 0.2f, "delay", 0.2f, "time", 0.6f));
		SoundManager.instance.PlaySingle (sound[1]);
		yield return new WaitForSeconds (0.2f);
		CheckResult (target);
	}

	/// <summary>
	/// Refills the slot 0.2 s after a drop and shows it again 0.2 s later. In the two helper modes
	/// the same tool piece is reset in place, and UIManager updates the food or gold count from it;
	/// otherwise a new wood or stone piece is rolled.
	/// </summary>
	private IEnumerator ResetItemLeftRight (GameObject item) {
		yield return new WaitForSeconds (0.2f);
		SoundManager.instance.PlaySingle (sound[0]);
		if (gameObject.GetComponent<UIManager> ().helpTreeAndRock) {
			item.transform.localPosition = new Vector3 (0f, 0f, -0.1f);
			item.transform.localScale = Vector3.one * 0.9f;
			food = gameObject.GetComponent<UIManager> ().UpdateFoodCount (item);

		} else if (gameObject.GetComponent<UIManager> ().helpMagicOrcs) {
			item.transform.localPosition = new Vector3 (0f, 0f, -0.1f);
			gold = gameObject.GetComponent<UIManager> ().UpdateGoldCount (item);

		} else {
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one * 0.9f;

			// A result of 0 from Utils.Choose gives wood and any other result gives stone; the
			// second roll is the level, used as the sprite index.
			if (Utils.Choose (60, 40) == 0) {
				item.GetComponent<SlotScript> ().type = Data.Types.Wood;
				item.GetComponent<SlotScript> ().level = Mathf.RoundToInt (Utils.Choose (65, 30, 5));
				item.GetComponent<SpriteRenderer> ().sprite = itemSpriteTrees [item.GetComponent<SlotScript> ().level];
			} else {
				item.GetComponent<SlotScript> ().type = Data.Types.Stone;
				item.GetComponent<SlotScript> ().level = Mathf.RoundToInt (Utils.Choose (65, 30, 5));
				item.GetComponent<SpriteRenderer> ().sprite = itemSpriteStone [item.GetComponent<SlotScript> ().level];
			}
		}
		yield return new WaitForSeconds (0.2f);
		item.SetActive (true);
	}

	/// <summary>
	/// Creates a new slot piece under parent at its origin, scaled to 0.9 with its collider
	/// enabled, and returns it.
	/// </summary>
	public GameObject AddItem (GameObject parent) {
		SoundManager.instance.PlaySingle (sound[0]);
		GameObject tempItem = Instantiate (itemClick);
		tempItem.transform.SetParent(parent.transform);


		if (Utils.Choose (60, 40) == 0) {
			tempItem.GetComponent<SlotScript> ().type = Data.Types.Wood;
			tempItem.GetComponent<SlotScript> ().level = Mathf.RoundToInt (Utils.Choose (65, 30, 5));
			tempItem.GetComponent<SpriteRenderer> ().sprite = itemSpriteTrees [tempItem.GetComponent<SlotScript> ().level];
		} else {
			tempItem.GetComponent<SlotScript> ().type = Data.Types.Stone;
			tempItem.GetComponent<SlotScript> ().level = Mathf.RoundToInt (Utils.Choose (65, 30, 5));
			tempItem.GetComponent<SpriteRenderer> ().sprite = itemSpriteStone [tempItem.GetComponent<SlotScript> ().level];
		}

		tempItem.GetComponent<BoxCollider2D> ().enabled = true;
		tempItem.transform.localPosition = Vector3.zero;
		tempItem.transform.localScale = Vector3.one * 0.9f;
		return tempItem;
	}

	/// <summary>
	/// Resets the UI, destroys any previous cells, then fills every cell at random. Cell [x, y]
	/// sits at local (-2 + 0.8x, -2 + 0.8y), so [0, 0] is at (-2, -2) and [5, 5] is at (2, 2).
	/// </summary>
	private void InitItemsAndSwapn () {
		gameObject.GetComponent<UIManager> ().ResetUI ();
		if (items != null) {
			DestroyAll ();
		}
		items = new ItemArray ();
		for (int x = 0; x < Data.Rows; x++) {
			for (int y = 0; y < Data.Columns; y++) {
				GameObject tempItem = Instantiate (item);
				tempItem.GetComponent<ItemScript> ().setRandom ();
				tempItem.transform.SetParent(grid.transform);
				tempItem.GetComponent<SpriteRenderer> ().sprite = SetSprite (tempItem.GetComponent<ItemScript> ().Type, tempItem.GetComponent<ItemScript> ().Level);
				tempItem.transform.localScale = Vector3.one * 0.9f;
				tempItem.transform.localPosition = new Vector3 (-2f + x * 0.8f, -2f + y * 0.8f, 0f);
				tempItem.GetComponent<ItemScript> ().Assign (x, y);
				items [x, y] = tempItem;
			}
		}
	}

	/// <summary>
	/// Returns false at the first Empty cell found and true only when no cell is Empty.
	/// </summary>
	public bool CheckGameOver () {
		for (int x = 0; x < Data.Rows; x++) {
			for (int y = 0; y < Data.Columns; y++) {
				if (items [x, y].GetComponent<ItemScript> ().Type == Data.Types.Empty) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Restores slot curSave from JSON: the totals go to the fields and the UI, then cells are
	/// rebuilt in the same x-outer, y-inner order SaveGame writes, so list entry 7 becomes cell [1,
	/// 1]. The list must hold 36 entries. If the key is missing, only LoadScreen runs and the board
	/// is left as it was.
	/// </summary>
	public void LoadGame () {
		gameObject.GetComponent<UIManager> ().LoadScreen ();
		if (DataStorage.exist (curSave)) {
			string save = DataStorage.get (curSave);
			Maps mps = JsonMapper.ToObject<Maps> (save);
			food = mps.food;
			gold = mps.gold;
			Score = mps.score;
			Move = mps.move;
			gameObject.GetComponent<UIManager> ().ResetUI (mps.gold, mps.food, mps.score, mps.move);
			int indexItem = 0;
			if (items != null) {
				DestroyAll ();
			}
			items = new ItemArray ();
			for (int x = 0; x < Data.Rows; x++) {
				for (int y = 0; y < Data.Columns; y++) {
					Item item = mps.items [indexItem++];
					GameObject tempItem = Instantiate (this.item);
					tempItem.GetComponent<ItemScript> ().FromData (item);
					tempItem.transform.SetParent(grid.transform);
					tempItem.GetComponent<SpriteRenderer> ().sprite = SetSprite (tempItem.GetComponent<ItemScript> ().Type, tempItem.GetComponent<ItemScript> ().Level);
					tempItem.transform.localScale = Vector3.one * 0.9f;
					tempItem.transform.localPosition = new Vector3 (-2f + x * 0.8f, -2f + y * 0.8f, 0f);
					items [x, y] = tempItem;
				}
			}
		}
	}

	/// <summary>
	/// Writes the totals and all 36 cells as JSON under curSave, then sets Has plus curSave to Yes
	/// so Start restores this slot; for Save2 that key is HasSave2.
	/// </summary>
	public void SaveGame () {
		Maps maps = new Maps ();
		maps.gold = gold;
		maps.food = food;
		maps.score = Score;
		maps.move = Move;

		List<Item> _items = new List<Item> ();
		for (int x = 0; x < Data.Rows; x++) {
			for (int y = 0; y < Data.Columns; y++) {
				Item item = items [x, y].GetComponent<ItemScript> ().ToData ();
				_items.Add (item);
			}
		}
		maps.items = _items;
		string json = JsonMapper.ToJson (maps);
		DataStorage.put (curSave, json);
		string has = "Has" + curSave;
		DataStorage.put (has, "Yes");
	}

	/// <summary>
	/// Marks the slot as unsaved so Start regenerates it; the stored JSON itself is kept.
	/// </summary>
	public void NoSaveGame () {
		string has = "Has" + curSave;
		DataStorage.put (has, "No");
	}

	/// <summary>
	/// Destroys every cell object; the caller replaces the ItemArray afterwards.
	/// </summary>
	private void DestroyAll () {
		for (int x = 0; x < Data.Rows; x++) {
			for (int y = 0; y < Data.Columns; y++) {
				Destroy (items [x, y]);
			}
		}
	}

	/// <summary>
	/// Skipped when no slot is active; otherwise the image is named after the slot, such as
	/// Save0.png.
	/// </summary>
	public void TakeScreenShoot () {
		if (curSave != string.Empty) {
			StartCoroutine (SaveImage (curSave));
		}
	}

	/// <summary>
	/// level indexes straight into the matching sprite list; Empty gives no sprite, and so does
	/// Other through the default case.
	/// </summary>
	public Sprite SetSprite (Data.Types type, int level) {
		switch (type) {
		case Data.Types.Empty:
			return null;
		case Data.Types.Wood:
			return itemSpriteTrees [level];
		case Data.Types.Stone:
			return itemSpriteStone [level];
		case Data.Types.Item:
			return itemSpriteItem [level];
		default:
			return null;
		}

	}

	/// <summary>
	/// Waits for the end of the frame so ReadPixels copies the finished screen, then writes the PNG
	/// under persistentDataPath and replaces any earlier file of that name. The texture is
	/// destroyed once it is encoded.
	/// </summary>
	public IEnumerator SaveImage (string filename) {
		yield return new WaitForEndOfFrame ();
		Texture2D screenTexture = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, true);
		screenTexture.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);
		screenTexture.Apply ();
		byte[] dataToSave = screenTexture.EncodeToPNG ();
		Destroy (screenTexture);
		string destination = Path.Combine (Application.persistentDataPath, filename + ".png");
		File.WriteAllBytes (destination, dataToSave);
	}
}
