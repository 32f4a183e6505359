using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public enum ExitsInRoomType
    {
        /// <summary>
        /// A side of a room that leads out to a corridor.
        /// </summary>
        XAxisP, ZAxisP, XAxisN, ZAxisN, Null
    }
}
