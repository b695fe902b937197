/*
 * Plays short sound effects through one audio source and keeps a music source beside it, surviving
 * scene loads. Start reads the saved "sound" preference and switches both sources on or off.
 * Muting works by disabling the components, so each effect method checks that the effect source is
 * active and enabled before playing.
 */
using UnityEngine;

public class SoundManager : Singleton<SoundManager>
{

    [SerializeField] private AudioSource musicAudio;
    [SerializeField] private AudioSource SFXAudio;
    
    [Header ("Clips")]
    [SerializeField] private AudioClip win;
    [SerializeField] private AudioClip lose;
    [SerializeField] private AudioClip playerUp;
    [SerializeField] private AudioClip playerDown;


    protected override void Awake()
    {
        base.Awake();
        // Keeps this object, and its two sources, alive when a new scene loads.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // A missing key reads as 1, so sound is on at first launch.
        if(PlayerPrefs.GetInt("sound", 1) == 0)
        {
            SoundOff();
        }
        else
        {
            SoundOn();
        }
    }

    public void WinSound()
    {
        // After SoundOff disables the source, isActiveAndEnabled is false and the clip is skipped.
        if (SFXAudio.isActiveAndEnabled)
        {
            SFXAudio.PlayOneShot(win);
        }
    }

    public void LoseSound()
    {
        if (SFXAudio.isActiveAndEnabled)
        {
            SFXAudio.PlayOneShot(lose);
        }
    }

    public void PlayerUpSound()
    {
        if (SFXAudio.isActiveAndEnabled)
        {
            SFXAudio.PlayOneShot(playerUp);
        }
    }

    public void PlayerDownSound()
    {
        if (SFXAudio.isActiveAndEnabled)
        {
            SFXAudio.PlayOneShot(playerDown);
        }
    }

    public void SoundOn()
    {
        musicAudio.enabled = true;
        SFXAudio.enabled = true;
    }

    public void SoundOff()
    {
        // The preference is not written here; UiManager.Sound saves it before calling this.
        musicAudio.enabled = false;
        SFXAudio.enabled = false;
    }
}
