/*
 * Scene-side handle for one room. It links the Room data to its index, its wall height and the
 * renderers ShellSpawner creates, which ThemedRoomGenerator later retextures.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public class RoomView : MonoBehaviour
    {
        public Room Data;
        public int Index;
        public float Height;
        public readonly List<Renderer> FloorRenderers = new();
        public readonly List<Renderer> CeilingRenderers = new();
        public readonly List<Renderer> WallRenderers = new();

        // Сетка 0.5 м
        public Vector3 OriginMeters => LevelGrid.ToWorld(Data.Position);
        public Vector3 SizeMeters => new Vector3(Data.Length * LevelGrid.Module, Height, Data.Width * LevelGrid.Module);
        /// <summary>
        /// Stays at the origin's floor level, because only x and z are offset by half the size.
        /// </summary>
        public Vector3 CenterMeters => OriginMeters + new Vector3(SizeMeters.x / 2f, 0, SizeMeters.z / 2f);
    }
}
