/*
 * Keeps a single instance alive across scene loads; a later copy destroys its own object, while
 * the first is renamed and marked DontDestroyOnLoad.
 */
using UnityEngine;

public class Will_GameManager : MonoBehaviour
{
    public static Will_GameManager Instance;
    public bool isShenHeBao;
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            this.name = "Will_GameManager";
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
