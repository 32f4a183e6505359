/*
 * Keeps one static room list shared by every instance and reached through the singleton. GetRooms
 * returns that live list, and GetLastRoom throws on an empty list through LINQ's Last.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using _Project.Scripts.Utilities;

namespace _Project.Scripts.LevelGenerating
{
    public class LevelManager : MonoSingleton<LevelManager>
    {
        [SerializeField] private readonly int curFloor;
        public static List<Room> Rooms = new List<Room>();

        public void AddRoom(Room room)
        {
            Rooms.Add(room);
        }

        public Room GetLastRoom()
        {
            return Rooms.Last();
        }

        public List<Room> GetRooms()
        {
            return Rooms;
        }
    }
}
