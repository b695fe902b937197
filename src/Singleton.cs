/*
 * A base class that keeps one static instance per type T. The first Awake registers itself, any
 * later one only logs an error, and OnDestroy clears the slot only when the registered object is
 * the one being destroyed.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	private static T instance;

	public static T Instance
	{
		get{ return instance; }
	}

	public static bool IsInitialized
	{
		get{ return instance != null; }
	}
	/// <summary>
	/// A subclass that overrides Awake must call base.Awake, as ColorManager and GameManager do, or
	/// Instance stays null.
	/// </summary>
	protected virtual void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("[Singleton] Trying to instantiate a second instance of a singleton class");
        }
        else
        {
            instance = (T) this;
        }
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
