using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public enum EntranceToRoomType
    {
        /// <summary>
        /// The side a room is entered from; Null marks the start room.
        /// </summary>
        XAxisP, ZAxisP, XAxisN, ZAxisN, Null
    }
}
