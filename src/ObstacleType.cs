/*
 * Names the two orientations an obstacle can take: horizontal or vertical.
 */
using UnityEngine;

public enum ObstacleType
{
    Horizontal,
    Vertical,
}
