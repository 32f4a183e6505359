/*
 * Lists the four axis sides a room can have exits on, plus Null.
 */
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public enum ExitsInRoomType
    {
        XAxisP, ZAxisP, XAxisN, ZAxisN, Null
    }
}
