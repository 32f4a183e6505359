/*
 * Lists the four axis sides a room can be entered from, plus Null.
 */
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public enum EntranceToRoomType
    {
        XAxisP, ZAxisP, XAxisN, ZAxisN, Null
    }
}
