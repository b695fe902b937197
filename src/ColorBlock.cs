/*
 * A block in a cluster that tints itself while inside a Danger trigger and is removed when it
 * touches an Obstacle. LookForNeighbours builds its neighbour list once. Connected then walks that
 * graph depth-first to see whether the block still reaches the Player-tagged object, using
 * wasChecked as the visited mark. ColorBlockManager owns removal and must clear every wasChecked
 * mark between walks.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorBlock : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer myRenderer;

    [HideInInspector]
    public bool connected, wasChecked;

    /// <summary>
    /// If blocks sit one unit apart, this radius reaches the four side neighbours but not the
    /// diagonal ones, which are about 1.41 away.
    /// </summary>
    private float detectionRadius = 0.7f;

    private List<Collider> neighbours = new List<Collider>();

    private ColorBlockManager blockManager;

    public bool Connected
    {
        get
        {
            // Resetting the result and marking this block visited before recursing stops cycles in
            // the neighbour graph from recursing forever.
            connected = false;
            wasChecked = true;
            if (this.tag == "Player")
            {
                connected = true;
            }
            else
            {
                // A direct Player neighbour settles the answer without any recursion.
                foreach (Collider c in neighbours)
                {
                    if (c != null)
                    {
                        if (c.tag == "Player")
                            connected = true;
                    }
                }
                // This recurses only into unvisited neighbours and stops once one reports
                // connected; destroyed neighbours compare equal to null and are skipped.
                foreach (Collider c in neighbours)
                {
                    if (c != null && !connected)
                    {
                        ColorBlock cb = c.GetComponent<ColorBlock>();
                        if (cb != null && !cb.wasChecked)
                            connected = cb.Connected;
                    }
                }
            }
            return connected;
        }
    }

    private void Awake()
    {
        // The manager is found on this object or one of its parents.
        blockManager = GetComponentInParent<ColorBlockManager>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Obstacle")
        {
            GameObject destroyEffect = Instantiate(ColorManager.Instance.destroyEffect, transform.position, Quaternion.identity);
            Vibration.Vibrate(50);
            Destroy(destroyEffect, 3);
            // The manager destroys this block and then re-checks every remaining block for a path
            // to the player.
            blockManager.RemoveBlock(this);
        }
        else
        {
            if (other.tag == "Danger")
            {
                myRenderer.material.color = ColorManager.Instance.GetDangerColor;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Danger")
        {
            myRenderer.material.color = ColorManager.Instance.GetNormalColor;
        }
    }

    public void LookForNeighbours()
    {
        // The overlap also returns this block's own collider, which the check below leaves out.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, detectionRadius);
        foreach (Collider c in hitColliders)
        {
            if (c.gameObject != gameObject)
            {
                // Non-block colliders such as the player's are kept, so the tag test in Connected
                // can find them; calling this again appends duplicates.
                neighbours.Add(c);
            }
        }
    }

    public void CheckConnection()
    {
        connected = Connected;
    }
}
