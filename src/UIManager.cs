/*
 * Drives the level HUD: the level label, the sound toggle, and the overlays for level completion
 * and game over. Other code sets the public flags isLevelCompleted and isGameOver, and Update then
 * advances the matching overlay every frame. Each fade adds deltaTime to a timer and feeds it to
 * Mathf.Lerp, which clamps at 1, so a fade holds once its timer passes 1. Button handlers forward
 * to the GameManager singleton, and the "sound" preference in PlayerPrefs is shared with
 * SoundManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UiManager : Singleton<UiManager>
{
    public Text lvNumber;
    public Image back;
    public Image sound;
    public Sprite soundOn;
    public Sprite soundOff;

    public Text lvCompleted;
    public Text tapContinue;

    public GameObject watchAdBtn;
    public GameObject tapToContinue;
    public GameObject tapToContinue_c;

    public GameObject menu;
    public GameObject gameplay;
    public GameObject gameOver;
    public Text reviveCount;

    /// <summary>
    /// Fade timers. t drives the opening fade, t2 the completion text, t3 the game-over text, t4
    /// the dark backdrop, shared by both overlays.
    /// </summary>
    private float t;
    private float t2;
    private float t3;
    private float t4;

    /// <summary>
    /// Nothing in this class sets these flags, and while one stays true its overlay is redrawn each
    /// frame.
    /// </summary>
    public bool isLevelCompleted;
    public bool isGameOver;

    private int _lv = 1;

    private int Lv {
        get {
            return _lv;
        }

        set {
            // PlayerPrefs.GetInt returns 0 for a missing key, so with no saved "lvNumber" the
            // level becomes 1 and 1 is stored.
            if (value == 0)
            {
                _lv = 1;
                PlayerPrefs.SetInt("lvNumber", 1);
                PlayerPrefs.Save();
            }
            else
            {
                _lv = value;
            }
        }
    }

    // Use this for initialization
    private void Start () {
        Lv = PlayerPrefs.GetInt("lvNumber");
        // The label comes from the scene's build index, not Lv: build index 0 shows level 1.
        lvNumber.text = "关卡 " + (SceneManager.GetActiveScene().buildIndex + 1);
        // GameObject.Find only returns active objects, so both buttons must be active here or
        // GetComponent is called on null.
        GameObject.Find("NoAds_btn").GetComponent<Animator>().SetBool("play", true);
        GameObject.Find("Sound_btn").GetComponent<Animator>().SetBool("play", true);


        if(PlayerPrefs.GetInt("sound", 1) == 1)
        {
            sound.sprite = soundOn;
        }
        else
        {
            sound.sprite = soundOff;
        }
    }
	
	// Update is called once per frame
	private void Update () {
        if (isGameOver)
        {
            GameOver();

        }
        // If both flags are set, both overlays run, and CompleteLevel runs second, so its text is
        // the one left showing.
        if (isLevelCompleted)
        {
            CompleteLevel();
        }

        // Fading and CompleteLevel both write the backdrop, so once completion starts at t below 1
        // the backdrop is written twice per frame by competing lerps until t reaches 1.
        if (t < 1f)
            Fading();

        // On Android, Unity reports the system back button as Escape.
        if (Input.GetKeyDown(KeyCode.Escape))
            QuitGame();
	}

    public void CannotRevive()
    {
        print("不能复活了");
        Will_ToAndroid.ShowVideoAD();
        watchAdBtn.transform.GetChild(0).gameObject.SetActive(false);
        watchAdBtn.transform.GetChild(1).gameObject.SetActive(false);
    }

    private void CompleteLevel()
    {
        // At 0.45 per second the text reaches full alpha after about 2.2 s. The backdrop rises at
        // 1.5 per second and reaches 0.55 alpha after about 0.67 s. The tap prompt starts its
        // animation once t2 passes 0.5, about 1.1 s in.
        t2+= 0.45f * Time.deltaTime;
        t4 += 1.5f * Time.deltaTime;

        tapToContinue.SetActive(false);
        tapToContinue_c.SetActive(true);

        lvCompleted.gameObject.SetActive(true);
        lvCompleted.text = "关卡通过";

        back.gameObject.SetActive(true);
        back.color = new Color(0f, 0f, 0f, Mathf.Lerp(0f, .55f, t4));
        lvCompleted.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, t2));

        tapContinue.gameObject.SetActive(true);
        tapContinue.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, t2));

        if (t2 > 0.5f)
        {
            tapContinue.GetComponent<Animator>().SetBool("play", true);
        }
    }

    public void ChangeReviveCount(int count)
    {
        reviveCount.text = count.ToString();
    }

    public void GameOver()
    {
        t3 += 0.45f * Time.deltaTime;
        t4 += 1.5f * Time.deltaTime;

        lvCompleted.gameObject.SetActive(true);
        lvCompleted.text = "游戏结束";

        tapContinue.gameObject.SetActive(true);

        back.gameObject.SetActive(true);
        back.color = new Color(0f, 0f, 0f, Mathf.Lerp(0f, .55f, t4));
        lvCompleted.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, t3));
        tapContinue.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, t3));

        tapToContinue.SetActive(true);

        // t4 passes 0.8 after about 0.53 s, so the watch-ad button appears while the text is still
        // fading in.
        if (t4 > .8f)
        {

            watchAdBtn.SetActive(true);
            watchAdBtn.GetComponent<Animator>().SetBool("play", true);
            tapContinue.GetComponent<Animator>().SetBool("play", true);
        }
    }

    public void Revive()
    {
        watchAdBtn.SetActive(false);
        tapContinue.gameObject.SetActive(false);
        back.gameObject.SetActive(false);
        lvCompleted.gameObject.SetActive(false);
        tapToContinue.SetActive(false);
        // Zeroing the timers makes a later game over fade in again from transparent.
        t3 = 0f;
        t4 = 0f;
    }

    public void StartGame()
    {
        menu.SetActive(false);
        gameplay.SetActive(true);
        GameObject.Find("Player").GetComponent<Player>().enabled = true;
        Singleton<GameManager>.Instance.StartGame();
    }

    public void Continue()
    {
        // Loads the scene named "UI" by name, whatever level is current.
        SceneManager.LoadScene("UI");
    }

    public void QuitGame()
    {
        Will_ToAndroid.ExitGame();
    }

    public void Sound()
    {
        // The saved value, the icon and SoundManager change together, and Save writes the choice
        // to storage at once.
        if(PlayerPrefs.GetInt("sound", 1) == 1)
        {
            sound.sprite = soundOff;
            PlayerPrefs.SetInt("sound", 0);
            PlayerPrefs.Save();
            Singleton<SoundManager>.Instance.SoundOff();
            Debug.Log("Sound OFF!");
            return;
        }
       
        sound.sprite = soundOn;
        PlayerPrefs.SetInt("sound", 1);
        PlayerPrefs.Save();
        Singleton<SoundManager>.Instance.SoundOn();
        Debug.Log("Sound ON!");
    }

    private void Fading()
    {
        // Update calls this only while t is below 1, so the backdrop goes from 0.55 alpha to clear
        // in about 0.67 s after the scene starts.
        t += 1.5f * Time.deltaTime;
        back.color = new Color(0f, 0f, 0f, Mathf.Lerp(.55f, 0f, t));
    }

    public void ButtonNextLevel()
    {
        Singleton<GameManager>.Instance.NextLevel();
    }

    public void ButtonRestart()
    {
        Singleton<GameManager>.Instance.Restart();
    }

    public void ButtonRevive()
    {
        Singleton<GameManager>.Instance.Revive();
    }
}
