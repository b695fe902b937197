/*
 * A moving saw hazard shaped by serialized area, height and type. Awake picks the box or round
 * saw, sizes the marked area and its danger trigger, and sets two end points. For Horizontal the
 * end points span the width of the area; for any other type they are five units apart vertically.
 * Update then swings the saw's rigidbody between them on a cosine wave, and beginAt sets the
 * starting phase.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private ObstacleType type;

    [Range(1, 27)]
    [SerializeField]
    private int horizontalArea = 1;
    [Range(1, 27)]
    [SerializeField]
    private int verticalArea = 1;

    [Range(1, 5)]
    [SerializeField]
    private int height = 1;

    [Range(0, 1)]
    [SerializeField]
    private float beginAt;

    [SerializeField]
    private float speed = 1;

    private bool isScalable = true;

    [Header("Components")]
    [SerializeField]
    private SpriteRenderer area;

    [SerializeField]
    private GameObject box, round;
    private float time;

    private float timeOffset;

    private GameObject saw;

    private Vector3 posA, posB;

    private Rigidbody obstacleRb;

    private BoxCollider dangerCollider;

    private void Awake()
    {
        if (dangerCollider == null)
            dangerCollider = area.GetComponent<BoxCollider>();

        // The box saw is used for the Vertical type or for any area deeper than one row; otherwise
        // the round saw is used.
        if (verticalArea > 1 || type == ObstacleType.Vertical)
        {
            round.SetActive(false);
            box.SetActive(true);
            saw = box;
        }
        else
        {
            box.SetActive(false);
            round.SetActive(true);
            saw = round;
        }
        if (area != null)
        {
            area.size = new Vector2(horizontalArea, verticalArea);
        }

        // Half of height minus one: height 1 gives 0, 2 gives 0.5, 3 gives 1 and 4 gives 1.5.
        float heightOffset = (height / 2) + (height % 2 == 0 ? -0.5f : 0);

        // The trigger is 0.1 smaller than the area on each axis and 3 units deep.
        dangerCollider.size = new Vector3(horizontalArea - 0.1f, verticalArea - 0.1f, 3f);
        if (type == ObstacleType.Horizontal)
        {
            // The same half-size rule applied to width: 3 gives 1 and 4 gives 1.5, the distance
            // from the centre to the outer cell centre on a unit grid.
            float horiOffset = (horizontalArea / 2) + (horizontalArea % 2 == 0 ? -0.5f : 0);
            if (saw != null)
            {
                saw.transform.localPosition = new Vector3(horiOffset, 0, 0);
                if (isScalable)
                {
                    // The saw is one unit wide along its travel and covers every row of the area.
                    saw.transform.localScale = new Vector3(1, height, verticalArea);
                }
                else
                {
                    saw.transform.localScale = Vector3.one + Vector3.up * height;
                }
               
            }

            posA = transform.position - transform.right * horiOffset + Vector3.up * heightOffset;
            posB = transform.position + transform.right * horiOffset + Vector3.up * heightOffset;
        }
        else
        {
            if (saw != null)
            {
                saw.transform.localPosition = Vector3.zero;
                if (isScalable)
                {
                    saw.transform.localScale = new Vector3(horizontalArea, height, verticalArea);
                }
                else
                {
                    saw.transform.localScale = Vector3.one + Vector3.up * height;
                }
            }

            posA = new Vector3(transform.position.x, transform.position.y + heightOffset, transform.position.z);
            posB = new Vector3(transform.position.x, transform.position.y + 5f + heightOffset, transform.position.z);
        }

       // beginAt 0 gives cos 0 = 1 and so posB, 1 gives 0 and so posA, and 0.5 gives the midpoint.
       float height_cosMult = (Mathf.Cos(Mathf.PI * beginAt) + 1) / 2;
       saw.transform.position = Vector3.Lerp(posA, posB, height_cosMult);

        if (obstacleRb == null)
        {
            // The rigidbody comes from the chosen saw; Movement does nothing without one.
            obstacleRb = saw.GetComponent<Rigidbody>();
        }

        // At time 0, (time + timeOffset) * speed equals PI * beginAt, so motion continues from the
        // start position set above.
        timeOffset = Mathf.PI * (beginAt / speed);
    }

    private void Update()
    {
        Movement();
    }

    private void Movement()
    {
        // With speed 0, timeOffset is infinite or NaN from Awake. The early return keeps it out of
        // the cosine.
        if (obstacleRb == null || speed == 0)
            return;


        time += Time.deltaTime;
        // One full back-and-forth takes 2π/speed seconds, about 6.28 s at speed 1.
        float height_cosMult = (Mathf.Cos((time + timeOffset) * speed) + 1) / 2;
        obstacleRb.MovePosition(Vector3.Lerp(posA, posB, height_cosMult));
    }
}
