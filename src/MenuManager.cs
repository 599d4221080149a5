/*
 * Drives the main menu. On start it seeds default settings in DataStorage, then it opens and
 * closes the settings popup and the save-slot picker, and it loads the Game scene after recording
 * which slot to use. Settings pass through the on/off images of the popup, so OpenSetting must
 * fill those images before CloseSetting saves them back. Save-slot previews come from PNG files in
 * the persistent data path, chosen by each slot's label text.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public GameObject Setting;
    public GameObject SelectedGame;
    public GameObject ExitPanel;
    public GameObject ImageSave1, ImageSave2, ImageSave3;

    public AudioClip[] Music, Sound, SoundUI;

    public void PlayGame()
    {
        SceneManager.LoadScene("Game");
    }

    /// <summary>
    /// Missing keys get defaults so the bool.Parse calls in this class find a value. Defaults are
    /// written as "true" while CloseSetting writes bool.ToString() ("True" or "False"); bool.Parse
    /// ignores case, so both forms read alike.
    /// </summary>
    void Start()
    {
        if (DataStorage.exist("Music"))
        {
            SoundManager.instance.musicSource.mute = !bool.Parse(DataStorage.get("Music"));
        }else
        {
            DataStorage.put("Music", "true");
            SoundManager.instance.musicSource.mute = !bool.Parse(DataStorage.get("Music"));
        }

        if (DataStorage.exist("Sound"))
        {
            SoundManager.instance.efxSource.mute = !bool.Parse(DataStorage.get("Sound"));
        }
        else
        {
            DataStorage.put("Sound", "true");
            SoundManager.instance.efxSource.mute = !bool.Parse(DataStorage.get("Sound"));
        }

        if (DataStorage.exist("ShowGrid"))
        {
        }else
        {
            DataStorage.put("ShowGrid", "true");
        }

        if (DataStorage.exist(Global._pf_max_score))
        {
        }else
        {
            DataStorage.put(Global._pf_max_score, "" + 0);
        }

        SoundManager.instance.PlayMusic(Music[0]);
    }

    /// <summary>
    /// A slot's preview is loaded only when its HasSave key holds exactly "Yes"; HasSave0 to
    /// HasSave2 map to the first to third image.
    /// </summary>
    public void OpenMap()
    {
        SoundManager.instance.PlaySingle(SoundUI[1]);
        SelectedGame.GetComponent<Animator>().Play("MainMenuSave");
        if ("Yes".Equals(DataStorage.get("HasSave0")))
        {
            ShowScreenshort(ImageSave1);
        }

        if ("Yes".Equals(DataStorage.get("HasSave1")))
        {
            ShowScreenshort(ImageSave2);
        }

        if ("Yes".Equals(DataStorage.get("HasSave2")))
        {
            ShowScreenshort(ImageSave3);
        }
    }

    public void CloseMap()
    {
        SoundManager.instance.PlaySingle(SoundUI[1]);
        SelectedGame.GetComponent<Animator>().Play("MainMenuPlay");
    }

    public void OpenSetting()
    {
        SoundManager.instance.PlaySingle(SoundUI[1]);

        string _valueSound = "True";
        string _valueMusic = "True";
        string _valueGrid = "True";

        _valueSound = DataStorage.get("Sound");
        _valueMusic = DataStorage.get("Music");
        _valueGrid = DataStorage.get("ShowGrid");

        Setting.SetActive(true);

        // For Sound and Music the child image is shown when the setting is off, while for ShowGrid
        // it is shown when the setting is on; CloseSetting reads the images back with the same
        // mapping.
        Setting.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().enabled = !bool.Parse(_valueSound);
        Setting.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Image>().enabled = !bool.Parse(_valueMusic);
        Setting.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>().enabled = bool.Parse(_valueGrid);

        Setting.GetComponent<Animator>().Play("PopuEnable");
    }

    /// <summary>
    /// Each slot button stores its zero-based index under "Save" before loading the Game scene, so
    /// Save1 writes "0".
    /// </summary>
    public void Save1()
    {
        SoundManager.instance.PlaySingle(SoundUI[1]);
        DataStorage.put("Save", "0");
        SceneManager.LoadScene("Game");
    }

    public void Save2()
    {
        SoundManager.instance.PlaySingle(SoundUI[1]);
        DataStorage.put("Save", "1");
        SceneManager.LoadScene("Game");
    }

    public void Save3()
    {
        SoundManager.instance.PlaySingle(SoundUI[1]);
        DataStorage.put("Save", "2");
        SceneManager.LoadScene("Game");
    }

    public void CloseSetting()
    {
        SoundManager.instance.PlaySingle(SoundUI[1]);
        string ssound = (!Setting.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().enabled).ToString();
        DataStorage.put("Sound", ssound);

        string smusic = (!Setting.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Image>().enabled).ToString();
        DataStorage.put("Music", smusic);

        string tmpshowgrid = (Setting.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>().enabled).ToString();
        DataStorage.put("ShowGrid", tmpshowgrid);

        // The mutes are applied from the values just stored, so the change takes effect before the
        // popup closes.
        SoundManager.instance.musicSource.mute = !bool.Parse(DataStorage.get("Music"));
        SoundManager.instance.efxSource.mute = !bool.Parse(DataStorage.get("Sound"));

        Setting.SetActive(false);
    }

    public void ShowScreenshort(GameObject image)
    {
        // The label at child 2 picks the file: "Game 1" to "Game 3" become Save0 to Save2, and any
        // other text is used as the file name unchanged.
        string _text = image.transform.GetChild(2).GetComponent<Text>().text;

        if (_text.Equals("Game 1"))
        {
            _text = "Save0";
        }else if(_text.Equals("Game 2"))
        {
            _text = "Save1";
        }
        else if (_text.Equals("Game 3"))
        {
            _text = "Save2";
        }

        // With no file the slot keeps its current sprite.
        if (!File.Exists(Path.Combine(Application.persistentDataPath, _text + ".png")))
        {
            return;
        }

        byte[] bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, _text + ".png"));

        // LoadImage replaces the texture size with the PNG's own, so this screen-sized allocation
        // does not limit the crop below.
        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.filterMode = FilterMode.Trilinear;
        texture.LoadImage(bytes);
        try
        {
            // The crop drops 19% at the bottom and 19% at the top. On an 800-pixel-high image
            // that is y = 152 and height = 496. The pivot is bottom centre at 1 pixel per unit.
            Sprite sprite = Sprite.Create(texture, new Rect(0, texture.height * 0.19f, texture.width, texture.height - texture.height * 0.38f), new Vector2(0.5f, 0), 1.0f);
            image.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = sprite;
        }catch (UnityException)
        {
            PlayerPrefs.DeleteAll();
        }

    }

    /// <summary>
    /// When MyAdvertisement.isAd() is true, the exit goes through MyAdvertisement.ExitGame and no
    /// panel is shown; otherwise ShowFullNormal is called and the exit panel asks for confirmation.
    /// </summary>
    public void onClickExit()
    {
        if (MyAdvertisement.isAd())
        {
            MyAdvertisement.ExitGame();
        }else
        {
            MyAdvertisement.ShowFullNormal();
            ExitPanel.SetActive(true);
        }
    }

    public void YesExit()
    {
        ExitPanel.SetActive(false);
        Application.Quit();
    }

    public void NoExit()
    {
        ExitPanel.SetActive(false);
    }

    public void openHightScore()
    {
        SceneManager.LoadScene("HighScore 480x800");
    }
}
