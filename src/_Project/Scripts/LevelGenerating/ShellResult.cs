/*
 * Spawn output. Views follow floor.Rooms order, so their indices match WallRun.RoomIndex.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public class ShellResult
    {
        public Transform Root;
        public List<RoomView> Views = new();
    }
}
