using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    /// <summary>
    /// The side of a room that a wall run lies along.
    /// </summary>
    public enum WallFacing { XP, XN, ZP, ZN }   // какая сторона комнаты
}
