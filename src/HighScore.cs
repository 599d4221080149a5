/*
 * Fetches a paged leaderboard over HTTP, parses its XML into player rows and builds one animated
 * list item per row inside a scrolling content panel. Awake wires the load, next, previous and OK
 * buttons. Start hides paging and calls ReadData, which builds the base URLs and requests page 1.
 * GetData fills ListPlayer and the page count, then ShowData lays out the rows and starts one fill
 * coroutine per row; the last row's coroutine shows the paging buttons again. SearchStage walks
 * the pages, starting from a stored page number, until it finds a row carrying this device's mark.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

public class HighScore : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the instance that awoke most recently, so other scripts can reach this
    /// screen without holding a reference.
    /// </summary>
    public static HighScore Instance;
    public RectTransform Content;
    public GameObject ItemPlayer;
    public GameObject ButtonLoad;
    public Button btnNext;
    public Button btnPrev;
    public Button btnOk;

    public Text message;

    /// <summary>
    /// StrURL ends at the page parameter, so a page number is appended by plain concatenation;
    /// url_myscore ends at the mark parameter in the same way.
    /// </summary>
    string StrURL, url_myscore;
    /// <summary>
    /// The device's unique identifier; a row whose mark element equals it belongs to this player.
    /// </summary>
    string mark;
    /// <summary>
    /// Vertical offset of the first row in local units, paired with dis_y, the spacing between
    /// rows; Awake chooses both from the screen layout.
    /// </summary>
    private float pos_y = -50;
    private float dis_y = 60;

    /// <summary>
    /// count is the total number of players reported by the server and countpage the number of
    /// 30-row pages; page is the page on screen and searchpage the page that GetMyProfile is
    /// probing.
    /// </summary>
    public int count, countpage, myscore, page, searchpage;
    public ManHinh _manhinh;
    List<InfoPlayer> ListPlayer = new List<InfoPlayer>();

    /// <summary>
    /// Search direction chosen on the stored page: true steps toward page 1, false toward later
    /// pages.
    /// </summary>
    bool searchLeft;

    void Awake()
    {
        Instance = this;

        message.text = string.Empty;

        // The 800x480 layout keeps the default -50 offset and a spacing of 60; any other value
        // moves the first row to -70 and doubles the spacing to 120.
        if (_manhinh == ManHinh.x800x480)
        {
            Camera.main.aspect = 0.6f;
            dis_y = 60;
        }
        else
        {
            pos_y = -70;
            Camera.main.aspect = 0.6f;
            dis_y = 120;
        }
        mark = SystemInfo.deviceUniqueIdentifier;
        page = 1;
        // The load button retries the current page, which is why GetData and GetMyProfile show it
        // again after a network error.
        ButtonLoad.GetComponent<Button>().onClick.AddListener(
            () => { StartCoroutine(GetData(StrURL + page)); });
        btnNext.onClick.AddListener(() => { GoToPage(+1); });
        btnPrev.onClick.AddListener(() => { GoToPage(-1); });
        // OK here and Escape in Update both load the scene at build index 0.
        btnOk.onClick.AddListener(() => { Application.LoadLevel(0); });
    }

    void Start()
    {
        btnNext.gameObject.SetActive(false);
        btnPrev.gameObject.SetActive(false);
        // ReadData must run before any request, because StrURL and url_myscore are empty until it
        // formats them.
        ReadData();

    }
    void LoadPage1()
    {
        StartCoroutine(GetData(StrURL +1));
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.LoadLevel(0);
        }
    }

    /// <summary>
    /// Fetches this player's own score by mark into myscore; the response body must be a plain
    /// integer, or int.Parse throws and the coroutine stops.
    /// </summary>
    IEnumerator GetMyScore(string Url)
    {
        WWW www = new WWW(Url);
        yield return www;
        if (www.error != null)
        {
            message.text = "Internet connection problems! Please check again!";
            ButtonLoad.SetActive(true);
        }
        else
        {
            string dulieu = www.text;
            myscore = int.Parse(dulieu);
        }
    }

    /// <summary>
    /// Downloads one page and replaces ListPlayer with its items; callers clear the old rows first,
    /// because ShowData only adds children.
    /// </summary>
    IEnumerator GetData(string Url)
    {
        message.text = "Loading...";
        WWW www = new WWW(Url);
        yield return www;
        if (www.error != null)
        {
            message.text = "Internet connection problems! Please check again!";
            ButtonLoad.SetActive(true);
        }
        else
        {
            ButtonLoad.SetActive(false);
            XDocument xmlDoc = XDocument.Parse(www.text);
            // Reads the count attribute of the first results element; if the XML has no results
            // element the list is empty and indexing it throws.
            string _c = (from x in xmlDoc.Descendants("results") select x.Attribute("count").Value).ToList()[0];
            count = int.Parse(_c);
            // Ceiling division by 30 rows per page: 61 players gives (61+29)/30 = 3 pages, 60
            // gives 2 and 0 gives 0.
            countpage = (count + 29) / 30;
            // Starts the own-score request without waiting for it; myscore is filled later.
            StartCoroutine(GetMyScore(url_myscore + mark));

            // Every items element needs all six child elements, or Value on a missing one throws
            // when ToList enumerates.
            IEnumerable<InfoPlayer> info = from x in xmlDoc.Descendants("items")
                                           select new InfoPlayer()
                                           {
                                               Id = x.Element("id").Value,
                                               Name = x.Element("name").Value,
                                               Score = x.Element("score").Value,
                                               Email = x.Element("email").Value,
                                               Mark = x.Element("mark").Value,
                                               Pos = x.Element("pos").Value
                                           };
            ListPlayer = info.ToList();
            message.text = string.Format("{0} Players", ListPlayer.Count);
            ShowData();
        }
    }
    /// <summary>
    /// Probes one page per call. When this device's mark is absent, it starts itself again on the
    /// neighbouring page, so the search runs as a chain of coroutines until a match, an
    /// out-of-range page or a network error.
    /// </summary>
    IEnumerator GetMyProfile()
    {
        message.text = string.Format("Searching...({0})", searchpage);
        // The valid range is 1..countpage, and countpage comes from the last GetData: it stays 0
        // until a page has loaded, so every probe ends here. Leaving the range falls back to page
        // 1 through GoToPage(0).
        if (searchpage>countpage || searchpage<1)
        {
            message.text = "Not Found!";
            GoToPage(0);
            yield return 0;
            yield break;
        }
        ButtonLoad.SetActive(false);
        print(searchpage);
        WWW www = new WWW(StrURL + searchpage);
        yield return www;
        if (www.error != null)
        {
            message.text = "Internet connection problems! Please check again!";
            ButtonLoad.SetActive(true);
        }
        else
        {
            message.text = string.Empty;
            XDocument xmlDoc = XDocument.Parse(www.text);
            // The direction is chosen only on the stored page. If that page's first score beats
            // the stored best, the search moves toward lower page numbers. Example: stored best
            // 500 and a first score of 800 give searchLeft true, so the next probe is
            // searchpage-1.
            if (PlayerPrefs.GetInt(Global._pf_my_page) == searchpage)
            {
                string _score = (from x in xmlDoc.Descendants("items") select x.Element("score").Value).Take(1).ToArray()[0];
                int _my_score = int.Parse(_score);
                if (_my_score > PlayerPrefs.GetInt(Global._pf_max_score))
                {
                    searchLeft = true;
                }
                else
                {
                    searchLeft = false;
                }
            }
            List<InfoPlayer> p_info = (from x in xmlDoc.Descendants("items")
                                       where x.Element("mark").Value == mark
                                       select new InfoPlayer()
                                       {
                                           Id = x.Element("id").Value,
                                           Name = x.Element("name").Value,
                                           Score = x.Element("score").Value,
                                           Email = x.Element("email").Value,
                                           Mark = x.Element("mark").Value,
                                           Pos = x.Element("pos").Value
                                       }).ToList();
            if (p_info.Count > 0)
            {
                page = searchpage;
                ListPlayer.Clear();
                // The page is parsed again without the mark filter, so the whole page is shown and
                // not only the matching row.
                ListPlayer = (from x in xmlDoc.Descendants("items")
                              select new InfoPlayer()
                              {
                                  Id = x.Element("id").Value,
                                  Name = x.Element("name").Value,
                                  Score = x.Element("score").Value,
                                  Email = x.Element("email").Value,
                                  Mark = x.Element("mark").Value,
                                  Pos = x.Element("pos").Value
                              }).ToList();
                // Destroy takes effect at the end of the frame, so childCount does not shrink
                // while this loop runs.
                for (int i = 0; i < Content.transform.childCount; i++)
                {
                    Destroy(Content.transform.GetChild(i).gameObject);
                }
                ShowData();
            }
            else
            {
                if (searchLeft)
                {
                    searchpage--;
                    StartCoroutine(GetMyProfile());
                }

                else
                {
                    searchpage++;
                    StartCoroutine(GetMyProfile());
                }

            }

        }
    }

    /// <summary>
    /// Starts the search on the page stored under the my_page key, or on page 1 when that key is
    /// missing.
    /// </summary>
    internal void SearchStage()
    {
        searchpage = 1;
        if (PlayerPrefs.HasKey(Global._pf_my_page))
            searchpage = PlayerPrefs.GetInt(Global._pf_my_page);
        StartCoroutine(GetMyProfile());
    }

    /// <summary>
    /// 0 resets to page 1, and -1 and +1 step back or forward; any other value reloads the current
    /// page. The paging buttons stay hidden until the last row of the new page finishes filling.
    /// </summary>
    internal void GoToPage(int value)
    {
        btnNext.gameObject.SetActive(false);
        btnPrev.gameObject.SetActive(false);
        switch (value)
        {
            case 0: page = 1; break;
            case -1: page--; break;
            case 1: page++; break;
        }

        if (Content.transform.childCount > 0)
        {
            for (int i = 0; i < Content.transform.childCount; i++)
            {
                Destroy(Content.transform.GetChild(i).gameObject);
            }
        }
        StartCoroutine(GetData(StrURL + page));
    }


    /// <summary>
    /// The page is derived from the first row's Pos at 30 rows per page: Pos 45 gives 45/30+1 = 2.
    /// This overrides whatever page was requested.
    /// </summary>
    void ShowData()
    {
        if (ListPlayer.Count > 0)
            page = int.Parse(ListPlayer[0].Pos) / 30+1;
        var w = ItemPlayer.GetComponent<RectTransform>().rect.width;
        // Content height is the item height times the row count plus two spacings of margin; 30
        // rows of height 50 with dis_y 60 give 1500+120 = 1620.
        var h = ListPlayer.Count * ItemPlayer.GetComponent<RectTransform>().rect.height + 2 * dis_y;
        Content.sizeDelta = new Vector2(w, h);
        // Sets the world y to 0 so each new page starts scrolled to the top.
        Content.transform.position = new Vector2(Content.transform.position.x, 0);

        for (int i = 0; i < ListPlayer.Count; i++)
        {
            GameObject go = ICTools.AddChild(Content.gameObject, ItemPlayer);
            go.transform.localPosition = new Vector3(0, -i * dis_y + pos_y);
            Image img = go.GetComponent<Image>();
            // Even and odd rows fill from opposite origins.
            img.fillOrigin = (i % 2 == 0) ? 0 : 1;
            // Only the last row's coroutine gets last=true, so the paging buttons appear once that
            // row is done.
            StartCoroutine(finish(0, img, ListPlayer[i], i == ListPlayer.Count - 1));
        }
    }
    /// <summary>
    /// Adds four times the frame time to the fill on each step and restarts itself with the new
    /// value rather than looping. At 60 fps each step adds about 0.067, so a row fills in about 15
    /// steps. Once value reaches 1, the row's Stage, Name and Score texts are set from _player.
    /// </summary>
    IEnumerator finish(float value, Image img, InfoPlayer _player, bool last = false)
    {
        var delta = Time.deltaTime * 4;
        yield return new WaitForSeconds(Time.deltaTime);
        if (value < 1)
        {
            value += delta;
            img.fillAmount = value;
            StartCoroutine(finish(value, img, _player, last));
        }
        else
        {
            Text txt_stage = img.transform.Find("Stage").GetComponent<Text>();
            Text txt_name = img.transform.Find("Name").GetComponent<Text>();
            Text txt_score = img.transform.Find("Score").GetComponent<Text>();

            img.gameObject.name = _player.Pos;
            txt_stage.text = _player.Pos;
            txt_name.text = _player.Name;
            txt_score.text = _player.Score;

            if (last)
            {
                // Next shows only before the last page and Prev only after the first; with
                // countpage 3, page 3 shows only Prev.
                btnNext.gameObject.SetActive(page < countpage);
                btnPrev.gameObject.SetActive(page > 1);
            }

        }
    }

    /// <summary>
    /// Each call adds the frame time to value and recurses while value is below 1. The deepest call
    /// reaches 1 and writes the row's texts, all within the same frame, with no animation.
    /// </summary>
    float LoadImg(float value, GameObject go, InfoPlayer _player)
    {
        if (value < 1)
        {
            value += Time.deltaTime;
            LoadImg(value, go,_player);
        }

        if (value >= 1)
        {
            value = 1;
            Text txt_stage = go.transform.Find("Stage").GetComponent<Text>();
            Text txt_name = go.transform.Find("Name").GetComponent<Text>();
            Text txt_score = go.transform.Find("Score").GetComponent<Text>();

            go.gameObject.name = _player.Pos;
            txt_stage.text = _player.Pos;
            txt_name.text = _player.Name;
            txt_score.text = _player.Score;

        }
        return value;
    }

    /// <summary>
    /// Puts the game id into the {0} placeholder of both templates before LoadPage1 requests page
    /// 1.
    /// </summary>
    void ReadData()
    {
        StrURL = string.Format(Global.url_top, Global.id);
        url_myscore = string.Format(Global.url_get, Global.id);
        LoadPage1();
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
    /// Builds the submit URL from the stored best score, a name, the device id and an email,
    /// URI-escaping the name and the email. An empty stored value becomes Player. The best score
    /// must parse as an integer, or the call throws before any request starts.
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
        _url = string.Format(Global.url_up, int.Parse(DataStorage.get(Global._pf_max_score)), System.Uri.EscapeDataString(_name), SystemInfo.deviceUniqueIdentifier, System.Uri.EscapeDataString(_email), Global.id);
       
        StartCoroutine(PostHightScore(_url));
    }
}

/// <summary>
/// Holds the URL templates, the game id and the preference key names that both screens use.
/// </summary>
public class Global
{
    /// <summary>
    /// The placeholders are {0} score, {1} name, {2} mark, {3} email and {4} game id, matching the
    /// argument order in UpHightScore.
    /// </summary>
    public static string url_up = "http://score.leaderboard.example:91/sc/score.jsp?partner_id=1&game_id={4}&score={0}&name={1}&mark={2}&email={3}";
    public static string url_top = "http://score.leaderboard.example:91/sc/GetDC?game_id={0}&page=";
    public static string url_get = "http://score.leaderboard.example:91/sc/getDiem?game_id={0}&mark=";
    public static int id = 454;
    public static string _pf_my_page = "my_page";
    public static string _pf_max_score = "max_score";
    public static string _pf_email = "email";
}

/// <summary>
/// One leaderboard row. Every field keeps the raw XML text, so numeric fields such as Pos are
/// parsed where they are used.
/// </summary>
public class InfoPlayer
{
    public string Id;
    public string Name;
    public string Score;
    public string Email;
    public string Mark;
    public string Pos;
}    
