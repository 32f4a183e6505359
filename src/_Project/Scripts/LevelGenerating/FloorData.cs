/*
 * Holds one floor's rooms, a depth per room, its wall runs, and its index, kind and generation
 * settings. Rooms enter through AddRoom, which records a depth and keeps the Start or Lift
 * reference by room type, or through AddCorridor, which records no depth. The filtered views query
 * the Rooms list by RoomType again each time they are enumerated. The two factory methods set up a
 * generated floor with a module size or a special floor with an id.
 */
using System.Collections.Generic;
using System.Linq;

namespace _Project.Scripts.LevelGenerating
{
    public class FloorData
    {
        public int Index;
        public FloorKind Kind;

        public int Seed;
        public int SizeModules;

        public readonly List<Room> Rooms = new List<Room>();
        public readonly Dictionary<Room, int> Depth = new Dictionary<Room, int>();
        public readonly List<WallRun> Walls = new List<WallRun>();
        public string SpecialId;
        public Room Start;
        public Room Lift;

        public IEnumerable<Room> Corridors => Rooms.Where(r => r.rt == RoomType.Corridor);
        public IEnumerable<Room> PlayableRooms => Rooms.Where(r => r.rt != RoomType.Corridor);
        public IEnumerable<Room> UnassignedRooms => Rooms.Where(r => r.rt == RoomType.Undefined);
        public IEnumerable<Room> OfType(RoomType type) => Rooms.Where(r => r.rt == type);

        /// <summary>
        /// Rooms added through AddCorridor have no Depth entry, so they report -1.
        /// </summary>
        public int GetDepth(Room room) => Depth.TryGetValue(room, out var d) ? d : -1;

        public void AddRoom(Room room, int depth)
        {
            Rooms.Add(room);
            Depth[room] = depth;
            // Start and Lift follow the room's type at the time it is added. A second room of the
            // same type replaces the earlier reference.
            if (room.rt == RoomType.Start) Start = room;
            else if (room.rt == RoomType.Lift) Lift = room;
        }

        public void AddCorridor(Room corridor)
        {
            Rooms.Add(corridor);
        }

        public void Remove(Room room)
        {
            Rooms.Remove(room);
            Depth.Remove(room);
            if (Start == room) Start = null;
            if (Lift == room) Lift = null;
        }

        /// <summary>
        /// Index, Kind, Seed, SizeModules and SpecialId keep their values.
        /// </summary>
        public void Clear()
        {
            Rooms.Clear();
            Depth.Clear();
            Walls.Clear();
            Start = null;
            Lift = null;
        }

        public static FloorData CreateGenerated(int index, int sizeModules)
        {
            return new FloorData { Index = index, Kind = FloorKind.Generated, SizeModules = sizeModules };
        }

        public static FloorData CreateSpecial(int index, string specialId)
        {
            return new FloorData { Index = index, Kind = FloorKind.Special, SpecialId = specialId };
        }
    }
}
