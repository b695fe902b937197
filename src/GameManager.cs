/*
 * A singleton that drives a level. On wake it loads the saved level if a different scene is open,
 * then plays the scene's stages in list order while switching GameState between Menu, Gameplay and
 * Interstage. The player and blocks call GameOver and StageComplete, and the player's finish calls
 * NextStage. Clearing the last stage saves the next level index and shows an ad.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : Singleton<GameManager>
{
	public GameState State { get { return state; } }

	public Stage currentStage { get; private set; }

	[Tooltip("Drag in here stages with a player.")]
	[SerializeField]
	private List<Stage> stages = new List<Stage>();

	[SerializeField]
	private GameObject soundManagerPrefab;

	private GameState state;

	private Player player;

	private int revivesLeft;
	/// <summary>
	/// This is the highest build index that is played; any higher index wraps to 1.
	/// </summary>
	private int maxLevels = 121;

	protected override void Awake ()
	{
		base.Awake ();
		// Only Revive decrements it, and GameOver reports CannotRevive once it reaches zero.
		revivesLeft = 3;
		// GetInt returns 0 when no level has been saved yet.
		int lastLevel = PlayerPrefs.GetInt("lastLevel", 0);
		if(lastLevel != SceneManager.GetActiveScene().buildIndex)
		{
			SceneManager.LoadScene(lastLevel);
		}
		// A sound manager is created from the prefab only if none exists yet.
		if (SoundManager.Instance == null) Instantiate (soundManagerPrefab);

	}
	void Start ()
	{
		StartStage ();
	}

	void StartStage ()
	{
		if (stages.Count > 0)
		{
			// stages[0] is always the current stage, because NextStage removes the finished one
			// before this runs again.
			stages [0].BeginStage ();
			player = stages [0].stagePlayer;
			currentStage = stages [0];
		}
	}

	void PlayerWon ()
	{
		Debug.Log ("Win");
		UiManager.Instance.isLevelCompleted = true;
		SoundManager.Instance.WinSound ();
		int index = SceneManager.GetActiveScene().buildIndex +1;
		// For example, from build index 121 the next index is 122, which exceeds maxLevels and
		// becomes 1.
		index = index > maxLevels ? 1 : index;
		PlayerPrefs.SetInt("lastLevel", index);
		Will_ToAndroid.ShowAD();
	}

	public void GameOver ()
	{
		// At zero the UI is told no revive is possible, but the rest of the game-over steps still
		// run.
		if(revivesLeft == 0)
        {
			UiManager.Instance.CannotRevive();         
        }

		UiManager.Instance.ChangeReviveCount (revivesLeft);
		Will_ToAndroid.ShowAD();
		Debug.Log("Game over.");
		// The Menu state stops player input and is the only state in which Restart reloads the
		// scene.
		state = GameState.Menu;
		UiManager.Instance.isGameOver = true;
		SoundManager.Instance.LoseSound ();
	}

	public void StageComplete ()
	{
		Debug.Log ("Stage completed.");
		// player is the current stage's player, set by StartStage.
		player.StandUp ();
		state = GameState.Interstage;
	}

	public void NextStage ()
	{
		// The finished stage is ended and dropped, so stages[0] becomes the next one.
		stages [0].EndStage ();
		stages.RemoveAt (0);

		if (stages.Count > 0)
		{
			StartStage ();
			state = GameState.Gameplay;
		} else
		{
			PlayerWon ();
		}
	}
    public void Revive()
    {
		state = GameState.Gameplay;
		player.ResetPlayer();
		UiManager.Instance.Revive();
		UiManager.Instance.isGameOver = false;
		Debug.Log("游戏复活");
		// Revive never checks the count; the UI learns the remaining value through
		// ChangeReviveCount in GameOver.
		revivesLeft--;
	}
	/// <summary>
	/// Unlike Revive, this path leaves revivesLeft unchanged.
	/// </summary>
	void CompleteMethod(bool completed, string advertiser)
	{
		// This receives the result of a rewarded ad; only a completed view restores play, and
		// otherwise the game-over state stays.
		Debug.Log("Closed rewarded from: " + advertiser + " -> Completed " + completed.ToString());
		if (completed)
		{
			state = GameState.Gameplay;
			player.ResetPlayer();
			UiManager.Instance.Revive();
			UiManager.Instance.isGameOver = false;
		}
	}
	public void Restart ()
	{
		// The scene reloads only from Menu, which is the state after game over.
		if (state == GameState.Menu)
			SceneManager.LoadScene (SceneManager.GetActiveScene ().buildIndex);
	}

	public void NextLevel ()
	{
		// Wraps past the last level to 1, as PlayerWon saves it.
		int index = SceneManager.GetActiveScene ().buildIndex + 1;
		SceneManager.LoadScene (index > maxLevels ? 1 : index);
	}

	/// <summary>
	/// The state field starts at its default, Menu, so play begins only when this is called.
	/// </summary>
	public void StartGame ()
	{
		state = GameState.Gameplay;
	}
}
