/*
 * On Awake, stores this object's T component in the static Instance; any later instance overwrites
 * it.
 */
using UnityEngine;

public class SingleMono<T> : MonoBehaviour where T:MonoBehaviour
{
    public static T Instance;

    private void Awake()
    {
        Instance = this.transform.GetComponent<T>();
    }
}
