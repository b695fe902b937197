using UnityEngine;

 /// <summary>
 /// Coarse game phases. Interstage comes between levels.
 /// </summary>
 public enum GameState
 {
     Menu,
     Gameplay,
     Interstage,
 }
