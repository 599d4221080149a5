/*
 * Runs the in-game HUD and popups. The coin, food, score and move counters are kept only as UI
 * text, and each change parses that text back into an integer. Opening the tree-and-rock or magic
 * panel hides the main controls and greys out each help item that current food or coins cannot pay
 * for. The settings popup loads the stored Sound, Music and ShowGrid flags into toggle images, and
 * Continues writes them back and applies them. At game over, score, food and coins are summed; a
 * sum above the stored best is saved and submitted to the leaderboard.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class UIManager : MonoBehaviour {

    public GameObject coin;
    public GameObject food;
    public GameObject score;
    public GameObject move;

    public GameObject bottom;
    public GameObject treeAndRock;
    public GameObject magic;

    public GameObject treeAndMagicPanel;
    public GameObject magicPanel;
    public GameObject Setting;
    public Sprite grids;
    public GameObject MainMenu;
    public GameObject GameOver;
    public List<GameObject> HelpTrees;
    public List<GameObject> HelpMagic;
    public bool helpTreeAndRock, helpMagicOrcs;
    /// <summary>
    /// The total from the last game over, stored as Score when the game-over popup closes.
    /// </summary>
    int final;
    void Update()
    {
        // Escape toggles settings: it opens the popup when hidden and closes it without saving
        // when shown.
        if (Input.GetKeyDown(KeyCode.Escape))
            OpenSettings();
    }

    /// <summary>
    /// Sends the request and ignores both the response and any error.
    /// </summary>
    IEnumerator PostHightScore(string _url)
    {
        WWW hs_get = new WWW(_url);
        yield return hs_get;

    }
    /// <summary>
    /// Builds the same submit URL as HighScore.UpHightScore; the stored best must parse as an
    /// integer, or the call throws before the request starts.
    /// </summary>
    public void UpHightScore()
    {
        string _url;
        string _email = PlayerPrefs.GetString(Global._pf_email);
        string _name = PlayerPrefs.GetString(Global._pf_email);
        if (string.IsNullOrEmpty(_name))
        {
            _name = "Player";
        }
        print(int.Parse(DataStorage.get(Global._pf_max_score)));
        _url = string.Format(Global.url_up, int.Parse(DataStorage.get(Global._pf_max_score)), Uri.EscapeDataString(_name), SystemInfo.deviceUniqueIdentifier, Uri.EscapeDataString(_email), Global.id);
        StartCoroutine(PostHightScore(_url));
    }
    /// <summary>
    /// Writes zeros into the four counters; later updates parse these texts, so they must stay
    /// plain integers.
    /// </summary>
    public void ResetUI()
    {
        coin.GetComponent<Text>().text = "" + 0;
        food.GetComponent<Text>().text = "" + 0;
        score.GetComponent<Text>().text = "" + 0;
        move.GetComponent<Text>().text = "" + 0;
    }
    public void ResetUI(int _gold, int _food, int _score, int _move)
    {
        coin.GetComponent<Text>().text = "" + _gold;
        food.GetComponent<Text>().text = "" + _food;
        score.GetComponent<Text>().text = "" + _score;
        move.GetComponent<Text>().text = "" + _move;
    }


    public int UpdateCoin(int count)
    {
        return UIAddCoin(count);
    }
    /// <summary>
    /// Adds count to the coin text and plays the label animation on the counter's first child; a
    /// negative count spends coins, so 120 coins with count -30 leaves 90. Returns the new total.
    /// </summary>
    int UIAddCoin(int count)
    {
        int _coin = int.Parse(coin.GetComponent<Text>().text);
        coin.transform.GetChild(0).GetComponent<Text>().text = "+" + count;
        coin.transform.GetChild(0).GetComponent<Animator>().Play("CoinAddAnimtion");
        _coin += count;
        coin.GetComponent<Text>().text = "" + _coin;
        return _coin;
    }



    public int UpdateFood(int count)
    {
        return UIAddFood(count);
    }

    /// <summary>
    /// Works like UIAddCoin but on the food counter, reusing the coin animation state.
    /// </summary>
    int UIAddFood(int count)
    {
        int _food = int.Parse(food.GetComponent<Text>().text);
        food.transform.GetChild(0).GetComponent<Text>().text = "+" + count;
        food.transform.GetChild(0).GetComponent<Animator>().Play("CoinAddAnimtion");
        _food += count;
        food.GetComponent<Text>().text = "" + _food;
        return _food;
    }

    public void UpdateScore(int count)
    {
        StartCoroutine(UpScore(count));
    }

    public void UpdateMove(int count)
    {
        move.GetComponent<Text>().text = "" + count;
    }

    /// <summary>
    /// Counts the score text up by one per step; each step waits 0.01/count seconds, which in
    /// practice is about one frame. After 250 steps, the remaining count-i is added at once.
    /// Example: count 400 takes 250 single steps and then adds 150 in one go. A count of 0 does
    /// nothing.
    /// </summary>
    IEnumerator UpScore(int count)
    {
        int s;
        for (int i = 0; i < count; i++)
        {
            if (i < 250)
            {
                yield return new WaitForSeconds(0.01f / count);
                s = int.Parse(score.GetComponent<Text>().text) + 1;
                score.GetComponent<Text>().text = "" + (s);
            }
            else
            {
                s = int.Parse(score.GetComponent<Text>().text) + count - i;
                score.GetComponent<Text>().text = "" + (s);
                break;
            }

        }
    }





    /// <summary>
    /// Hides the main controls, shows the panel and sets the help flag, then greys out items
    /// against the current food.
    /// </summary>
    public void TreeAndRockOpen()
    {
        treeAndRock.SetActive(false);
        magic.SetActive(false);
        bottom.SetActive(false);

        treeAndMagicPanel.SetActive(true);
        helpTreeAndRock = true;
        ReloadHelpTree(int.Parse(food.GetComponent<Text>().text));
    }

    /// <summary>
    /// The cost is the first space-separated word of the sibling label's text, so a label starting
    /// with 15 gives a cost of 15. The cost is subtracted from food, and the panel is refreshed
    /// with what remains.
    /// </summary>
    public int UpdateFoodCount(GameObject go)
    {
        int count = int.Parse(go.transform.parent.GetChild(1).GetChild(0).GetComponent<Text>().text.Split(' ')[0]);
        int foodLeft = UpdateFood(-count);
        ReloadHelpTree(foodLeft);
        return foodLeft;
    }

    /// <summary>
    /// Does the same for coins and the magic panel.
    /// </summary>
    public int UpdateGoldCount(GameObject go)
    {
        int count = int.Parse(go.transform.parent.GetChild(1).GetChild(0).GetComponent<Text>().text.Split(' ')[0]);
        int coinLeft = UpdateCoin(-count);
        ReloadHelpGold(coinLeft);
        return coinLeft;
    }



    /// <summary>
    /// An item is shown at full alpha with its collider enabled when food covers its cost, and at
    /// half alpha with its collider disabled otherwise, so unaffordable items can't be tapped.
    /// Example: food 10 and cost 15 give alpha 0.5 and no collider. All items take their RGB from
    /// the first item's sprite.
    /// </summary>
    public void ReloadHelpTree(int food)
    {
        foreach (GameObject go in HelpTrees)
        {
            int count = int.Parse(go.transform.GetChild(1).GetChild(0).GetComponent<Text>().text.Split(' ')[0]);
            Color _color = HelpTrees[0].transform.GetChild(0).GetComponent<SpriteRenderer>().color;
            _color.a = food >= count ? 1 : 0.5f;

            go.transform.GetChild(0).GetComponent<BoxCollider2D>().enabled = food >= count;

            go.transform.GetChild(0).GetComponent<SpriteRenderer>().color = _color;
            go.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = _color;

        }
    }



    /// <summary>
    /// Uses the same rule as ReloadHelpTree, applied to coins and the HelpMagic items.
    /// </summary>
    public void ReloadHelpGold(int gold)
    {
        foreach (GameObject go in HelpMagic)
        {
            int count = int.Parse(go.transform.GetChild(1).GetChild(0).GetComponent<Text>().text.Split(' ')[0]);
            Color _color = HelpMagic[0].transform.GetChild(0).GetComponent<SpriteRenderer>().color;
            _color.a = gold >= count ? 1 : 0.5f;

            go.transform.GetChild(0).GetComponent<BoxCollider2D>().enabled = gold >= count;

            go.transform.GetChild(0).GetComponent<SpriteRenderer>().color = _color;
            go.transform.GetChild(1).GetChild(0).GetComponent<Text>().color = _color;

        }
    }
    /// <summary>
    /// Restores the controls hidden by TreeAndRockOpen and clears its help flag.
    /// </summary>
    public void TreeAndRockExit()
    {
        treeAndRock.SetActive(true);
        magic.SetActive(true);
        bottom.SetActive(true);
        treeAndMagicPanel.SetActive(false);
        helpTreeAndRock = false;
    }



    public void MagicOpen()
    {
        treeAndRock.SetActive(false);
        magic.SetActive(false);
        bottom.SetActive(false);
        magicPanel.SetActive(true);
        helpMagicOrcs = true;
        ReloadHelpGold(int.Parse(coin.GetComponent<Text>().text));
    }

    public void MagicExit()
    {
        treeAndRock.SetActive(true);
        magic.SetActive(true);
        bottom.SetActive(true);
        magicPanel.SetActive(false);
        helpMagicOrcs = false;
    }




    public void SaveGame()
    {
        BroadGame.instance.SaveGame();
    }
    public void LoadGame()
    {
        BroadGame.instance.LoadGame();
    }

    /// <summary>
    /// Takes a screenshot before showing the popup. The sound and music images are shown when that
    /// setting is off and the grid image when the grid is on; Continues reads them back with the
    /// same inversion.
    /// </summary>
    public void OpenSettings()
    {
        if (!Setting.activeSelf)
        {
            BroadGame.instance.TakeScreenShoot();
            string sound = "True", music = "True", grid = "True";
            // Stored values are used only when all three keys exist; if any key is missing, all
            // three fall back to True.
            if (DataStorage.exist("Sound") && DataStorage.exist("Music") && DataStorage.exist("ShowGrid"))
            {
                sound = DataStorage.get("Sound");
                music = DataStorage.get("Music");
                grid = DataStorage.get("ShowGrid");
            }

            Setting.SetActive(true);
            Setting.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().enabled = !bool.Parse(sound);
            Setting.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Image>().enabled = !bool.Parse(music);
            Setting.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>().enabled = bool.Parse(grid);
            Setting.GetComponent<Animator>().Play("PopuEnable");
        }
        else
            Setting.SetActive(false);
    }

    /// <summary>
    /// Saves before leaving, unlike QuitYes and CloseGameover, which call NoSaveGame.
    /// </summary>
    public void OpenMainMenu()
    {
        SaveGame();
        Application.LoadLevel("Menu");
    }

    /// <summary>
    /// Plays the settings close animation and opens the MainMenu popup, which QuitYes or QuitNo
    /// answers.
    /// </summary>
    public void ResetGame()
    {
        Setting.GetComponent<Animator>().Play("PopuDisable");
        MainMenu.SetActive(true);
        MainMenu.GetComponent<Animator>().Play("PopuEnable");
    }

    public void QuitYes()
    {
        BroadGame.instance.NoSaveGame();
        Application.LoadLevel("Menu");
    }
    /// <summary>
    /// Closes both popups and returns to play.
    /// </summary>
    public void QuitNo()
    {
        MainMenu.GetComponent<Animator>().Play("PopuEnable");
        Setting.SetActive(false);
        MainMenu.SetActive(false);
    }

    public void SoundButton()
    {
    }
    public void MusicButton()
    {
    }
    public void ShowGridButton()
    {
    }
    /// <summary>
    /// Sound and music are stored as the inverse of their image state and the grid as-is, all as
    /// bool.ToString text so that bool.Parse can read them back. The stored values are then applied
    /// to the audio sources and the grid sprite.
    /// </summary>
    public void Continues()
    {
        string _sound = (!Setting.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().enabled).ToString();
        DataStorage.put("Sound", _sound);

        string _music = (!Setting.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Image>().enabled).ToString();
        DataStorage.put("Music", _music);

        string _showGrid = Setting.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>().enabled.ToString();
        DataStorage.put("ShowGrid", _showGrid);

        SoundManager.instance.musicSource.mute = !bool.Parse(DataStorage.get("Music"));
        SoundManager.instance.efxSource.mute = !bool.Parse(DataStorage.get("Sound"));
        BroadGame.instance.grid.GetComponent<SpriteRenderer>().sprite = bool.Parse(DataStorage.get("ShowGrid")) ? grids : null;
        Setting.SetActive(false);
    }
    /// <summary>
    /// All three keys must already hold True or False text, or bool.Parse throws.
    /// </summary>
    public void LoadScreen()
    {
        SoundManager.instance.musicSource.mute = !bool.Parse(DataStorage.get("Music"));
        SoundManager.instance.efxSource.mute = !bool.Parse(DataStorage.get("Sound"));
        BroadGame.instance.grid.GetComponent<SpriteRenderer>().sprite = bool.Parse(DataStorage.get("ShowGrid")) ? grids : null;
    }

    /// <summary>
    /// The final total is score plus food plus coins, so 500+20+30 = 550. Only a total strictly
    /// above the stored best shows the new-best texts, stores the email and the best, and submits
    /// them. A tie does not count. With no stored best, the first total is stored and submitted
    /// without a comparison.
    /// </summary>
    public void HasGameOver()
    {
        MyAdvertisement.ShowFullNormal();
        GameOver.SetActive(true);
        int _score = BroadGame.instance.Score;
        GameOver.transform.GetChild(0).GetChild(2).GetChild(4).GetComponent<Text>().text = "" + _score;
        int _food = int.Parse(food.GetComponent<Text>().text);
        GameOver.transform.GetChild(0).GetChild(2).GetChild(5).GetComponent<Text>().text = "" + _food;
        int _gold = int.Parse(coin.GetComponent<Text>().text);
        GameOver.transform.GetChild(0).GetChild(2).GetChild(6).GetComponent<Text>().text = "" + _gold;
        final = _score + _food + _gold;
        GameOver.transform.GetChild(0).GetChild(2).GetChild(7).GetComponent<Text>().text = "" + final;
        if (DataStorage.exist(Global._pf_max_score))
        {
            int pastScore = int.Parse(DataStorage.get(Global._pf_max_score));
            if (pastScore < final)
            {
                GameOver.transform.GetChild(0).GetChild(2).GetChild(8).GetComponent<Text>().enabled = true;
                GameOver.transform.GetChild(0).GetChild(2).GetChild(9).GetComponent<Text>().enabled= true;
                GameOver.transform.GetChild(0).GetChild(2).GetChild(9).GetComponent<Text>().text = "" + final;
                DataStorage.put(Global._pf_email, MyAdvertisement.GetNameEmail());
                DataStorage.put(Global._pf_max_score, "" + final);
                print(DataStorage.get(Global._pf_email));
                print(DataStorage.get(Global._pf_max_score));
                UpHightScore();
            }
            else
            {
                GameOver.transform.GetChild(0).GetChild(2).GetChild(8).GetComponent<Text>().enabled = false;
                GameOver.transform.GetChild(0).GetChild(2).GetChild(9).GetComponent<Text>().enabled = false;
            }
                
        }
        else
        {
            DataStorage.put(Global._pf_email, MyAdvertisement.GetNameEmail());
            DataStorage.put(Global._pf_max_score, "" + final);
            UpHightScore();
        }   
    }
    /// <summary>
    /// Stores the last total under Score, calls NoSaveGame and returns to Menu.
    /// </summary>
    public void CloseGameover()
    {
        DataStorage.put("Score", "" + final);
        BroadGame.instance.NoSaveGame();
        Application.LoadLevel("Menu");
    }
}
