/*
 * One stage of a level, whose first child holds its Player; GameManager begins and ends stages in
 * order.
 */
using UnityEngine;

public class Stage : MonoBehaviour
{
	private Player player;

	public Player stagePlayer
    {
		get { return player; }
    }
	void Awake ()
	{
		// Only child 0 is checked, so the Player must be the first child.
		if (transform.childCount > 0)
			player = transform.GetChild (0).GetComponent<Player> ();
	}

	public void BeginStage ()
	{
		player.gameObject.SetActive (true);
		player.ResetPlayer ();
	}

	public void EndStage ()
	{
		player.enabled = false;

	}
}
