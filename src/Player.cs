/*
 * The draggable player piece. In Gameplay, a press records the offset from the ground point under
 * the pointer, dragging moves the target so that offset is kept, and release snaps the target to
 * whole x and z. Movement smooth-damps the rigidbody toward that target every frame. Touching an
 * Obstacle or a GameBoundary ends the game, while after StageComplete the piece flies to the stage
 * position and hitting Finish advances to the next stage.
 */
using UnityEngine;

public class Player : MonoBehaviour, IBlock
{
	[SerializeField]
	private LayerMask groundMask;

	[Header("Settings")]
	[SerializeField]
	private float smoothTime = 0.5f;

	[Header("Components")]
	[SerializeField]
	private Animator anim;

	private bool moveToFinish;

	/// <summary>
	/// velocity is SmoothDamp's running state, movePos is the target, and offset is the piece
	/// position minus the pointer's ground hit at press time.
	/// </summary>
	private Vector3 velocity, movePos, offset;

	private bool move;

	private Rigidbody myRb;

	private Vector3 startPos;
	private void Awake()
    {
        myRb = GetComponent<Rigidbody>();
		startPos = transform.position;
    }

    private void Update()
    {
		HandleInput();
		Movement();
	}

	private void OnTriggerEnter(Collider other)
    {
		if(other.tag == "Obstacle"|| other.tag == "GameBoundary")
        {
			if (GameManager.Instance.State == GameState.Gameplay)
			{
				GameManager.Instance.GameOver();
				CameraShake.Instance.Shake(0.5f);
				return;
			}
		}
		if(other.tag == "Finish")
        {
			// Disabling the trigger lets the finish fire only once.
			other.enabled = false;
			anim.SetTrigger("Finish");
			// Finish runs one second later, after the Finish animation starts.
			Invoke("Finish", 1f);
        }
	}
	private void HandleInput()
    {
		if (GameManager.Instance.State == GameState.Gameplay && Input.GetMouseButtonDown(0))
		{
			move = true;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			// If the ray misses the ground, pos stays at the origin and the offset is measured
			// from there.
			Vector3 pos = Vector3.zero;
			if (Physics.Raycast(ray, out hit, 100f, groundMask))
			{
				pos = hit.point;
				// Flattening to y 0 keeps the target on the ground plane.
				pos.y = 0;
			}

			offset = transform.position - pos;
			anim.SetBool("Grounded", false);
			SoundManager.Instance.PlayerUpSound();
		}

		// Release is handled in every state, so the target still snaps to the grid after play
		// stops.
		if (Input.GetMouseButtonUp(0))
		{
			move = false;
			// Rounding puts the target on the unit grid, so x 2.6 and z -0.4 become 3 and 0.
			movePos.x = Mathf.RoundToInt(movePos.x);
			movePos.z = Mathf.RoundToInt(movePos.z);
			anim.SetBool("Grounded", true);
			SoundManager.Instance.PlayerDownSound();
		}

		if (move)
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			Vector3 pos = Vector3.zero;
			if (Physics.Raycast(ray, out hit, 100f, groundMask))
			{
				pos = hit.point;
				pos.y = 0;
			}

			movePos = pos + offset;
		}
	}
    private void Movement()
    {
		if(GameManager.Instance.State == GameState.Gameplay)
        {
			myRb.MovePosition(Vector3.SmoothDamp(transform.position, movePos, ref velocity, smoothTime));
		}
        else
        {
			if(GameManager.Instance.State == GameState.Interstage && moveToFinish)
            {
				// The piece heads for the current stage's own position at a capped speed of 10.
				myRb.MovePosition(Vector3.SmoothDamp(transform.position, GameManager.Instance.currentStage.transform.position, ref velocity, smoothTime, 10));
			}
        }
    }
	public void ResetPlayer()
    {
		move = false;
		movePos.x = Mathf.RoundToInt(movePos.x);
		movePos.z = Mathf.RoundToInt(movePos.z);
		anim.SetBool("Grounded", true);
		
		transform.position = startPos;
		// The target is set to the same point as the teleport, so SmoothDamp does not pull the
		// piece back toward the old target.
		movePos = startPos;
		
		anim.SetTrigger("Continue");
	}
	public void StandUp ()
	{
		anim.SetBool ("Fly", true);
		// Movement to the finish starts one second after the Fly pose.
		Invoke ("StartMovingToFinish", 1f);
	}

	public void StartMovingToFinish ()
	{
		moveToFinish = true;
	}

	void Finish()
    {
		GameManager.Instance.NextStage();
	}

	/// <summary>
	/// These IBlock answers are fixed: the piece is the player, always connected, and never marked
	/// checked.
	/// </summary>
	public bool isPlayer()
    {
		return true;
    }

    public bool isConnected()
    {
		return true;
    }

    public bool isChecked()
    {
		return false;
    }
}
