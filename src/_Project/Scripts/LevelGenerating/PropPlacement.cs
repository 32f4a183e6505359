/*
 * Names four placement options: AlongWall, Corner, Center and Anywhere.
 */
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public enum PropPlacement { AlongWall, Corner, Center, Anywhere }
}
