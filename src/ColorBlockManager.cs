/*
 * Holds every block in the scene. After each removal it waits for the end of the frame, destroys
 * every block whose Connected walk no longer reaches the player (with an effect and a vibration),
 * and completes the stage once no blocks remain outside the Menu state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColorBlockManager : MonoBehaviour
{
    public List<ColorBlock> colorBlocks = new List<ColorBlock>();

    public List<ColorBlock> blocksToDestroy = new List<ColorBlock>();

    private void Awake()
    {
        // FindObjectsOfType returns every active ColorBlock in the scene, not only the children of
        // this manager.
        foreach(ColorBlock c in FindObjectsOfType<ColorBlock>() )
        {
            colorBlocks.Add(c);
        }

        SetUp();
    }

    public void SetUp()
    {
        foreach(ColorBlock c in colorBlocks)
        {
            c.LookForNeighbours();
        }
    }

    public void RemoveBlock(ColorBlock block)
    {
        if (block != null)
        {
            colorBlocks.Remove(block);
            Destroy(block.gameObject);
        }

        // The re-check runs even when block is null.
        StartCoroutine(ResetBlocks());
    }

    IEnumerator ResetBlocks()
    {
        // Waiting lets this frame's Destroy calls finish, so removed blocks read as null to their
        // neighbours.
        yield return new WaitForEndOfFrame();

        blocksToDestroy = new List<ColorBlock>();

        foreach (ColorBlock c in colorBlocks)
        {
            if (c != null && !c.Connected)
            {
                blocksToDestroy.Add(c);
            }

            // Visit marks are cleared after each block's walk, so the next block's walk starts
            // fresh.
            foreach (ColorBlock cb in colorBlocks)
            {
                cb.wasChecked = false;
            }
        }
        foreach (ColorBlock c in blocksToDestroy)
        {
            colorBlocks.Remove(c);
            GameObject destroyEffect = Instantiate(ColorManager.Instance.destroyEffect, c.transform.position, Quaternion.identity);
            Vibration.Vibrate(50);
            Destroy(destroyEffect, 3);
            Destroy(c.gameObject);
        }
        blocksToDestroy.Clear();

        // Emptying the board ends the stage unless the game is already in Menu, the game-over
        // state.
        if (colorBlocks.Count < 1 && GameManager.Instance.State != GameState.Menu)
            GameManager.Instance.StageComplete();
    }
}
