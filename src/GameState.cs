/*
 * The states the game manager switches between: menu or game over, active play, and the pause
 * between stages.
 */
using UnityEngine;

public enum GameState
{
    Menu,
    Gameplay,
    Interstage
}
