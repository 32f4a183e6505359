/*
 * Turns a floor's rooms and corridors into wall segments on the cell grid and writes them to
 * floor.Walls. Build clears that list and collects gap lines at both ends of each entry in
 * floor.Corridors. It then gives every room four sides with those gaps cut out, while floor.Rooms
 * entries whose rt is Corridor get only their two long sides and no gaps. Each segment stores its
 * room's index in floor.Rooms, which the spawner uses as the parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    /// <summary>
    /// One straight wall piece. Start is the (x, z) cell where it begins. It extends Length cells
    /// along z when Facing is XP or XN, and along x otherwise.
    /// </summary>
    [Serializable]
    public struct WallRun
    {
        public Vector2Int Start;
        public int Length;         // в клетках
        public WallFacing Facing;
        public int RoomIndex;      // чья это стена

        public WallRun(Vector2Int start, int length, WallFacing facing, int roomIndex)
        {
            Start = start;
            Length = length;
            Facing = facing;
            RoomIndex = roomIndex;
        }
    }

    public static class ShellBuilder
    {
        public static void Build(FloorData floor)
        {
            floor.Walls.Clear();

            var gaps = CollectGaps(floor);

            for (int i = 0; i < floor.Rooms.Count; i++)
            {
                var room = floor.Rooms[i];

                int x0 = room.Position.x;
                int x1 = x0 + room.Length;
                int z0 = room.Position.y;
                int z1 = z0 + room.Width;

                if (room.rt == RoomType.Corridor)
                {
                    // Коридор ставит две продольные стены
                    if (IsAlongX(room))
                    {
                        AddSide(floor, i, false, z0, x0, x1, WallFacing.ZP, null);
                        AddSide(floor, i, false, z1, x0, x1, WallFacing.ZN, null);
                    }
                    else
                    {
                        AddSide(floor, i, true, x0, z0, z1, WallFacing.XP, null);
                        AddSide(floor, i, true, x1, z0, z1, WallFacing.XN, null);
                    }

                    continue;
                }

                // Комната ставит все четыре стены, но в дырах коридоров
                AddSide(floor, i, false, z0, x0, x1, WallFacing.ZP, gaps);
                AddSide(floor, i, false, z1, x0, x1, WallFacing.ZN, gaps);
                AddSide(floor, i, true, x0, z0, z1, WallFacing.XP, gaps);
                AddSide(floor, i, true, x1, z0, z1, WallFacing.XN, gaps);
            }
        }

        /// <summary>
        /// The first exit decides the axis. With no exits the longer side decides, and a square
        /// room counts as along X.
        /// </summary>
        private static bool IsAlongX(Room c)
        {
            if (c.exits != null && c.exits.Count > 0)
            {
                return c.exits[0] is ExitsInRoomType.XAxisP or ExitsInRoomType.XAxisN;
            }

            return c.Length >= c.Width;
        }

        private struct Gap
        {
            /// <summary>
            /// Vertical means the gap lies on a line of constant x and spans z from From to To.
            /// </summary>
            public bool Vertical;
            public int Line;
            public int From, To;
        }

        private static List<Gap> CollectGaps(FloorData floor)
        {
            var result = new List<Gap>();

            foreach (var corridor in floor.Corridors)
            {
                int x0 = corridor.Position.x;
                int x1 = x0 + corridor.Length;
                int z0 = corridor.Position.y;
                int z1 = z0 + corridor.Width;

                // A corridor along X opens at its two short ends, x0 and x1, across its full width
                // z0..z1. The other orientation mirrors this.
                if (IsAlongX(corridor))
                {
                    result.Add(new Gap { Vertical = true, Line = x0, From = z0, To = z1 });
                    result.Add(new Gap { Vertical = true, Line = x1, From = z0, To = z1 });
                }
                else
                {
                    result.Add(new Gap { Vertical = false, Line = z0, From = x0, To = x1 });
                    result.Add(new Gap { Vertical = false, Line = z1, From = x0, To = x1 });
                }
            }

            return result;
        }

        // Добавляет стену на отрезке [from, to], вырезая дыры
        private static void AddSide(FloorData floor, int owner, bool vertical,
            int line, int from, int to, WallFacing facing, List<Gap> gaps)
        {
            int cursor = from;

            if (gaps != null)
            {
                var matching = new List<Gap>();

                foreach (var g in gaps)
                {
                    // Only gaps on the same line and orientation that overlap the open span count.
                    // A gap that merely touches an end, such as g.To == from, is ignored.
                    if (g.Vertical == vertical && g.Line == line && g.To > from && g.From < to)
                    {
                        matching.Add(g);
                    }
                }

                matching.Sort((a, b) => a.From.CompareTo(b.From));

                foreach (var gap in matching)
                {
                    if (gap.From > cursor)
                    {
                        AddRun(floor, owner, vertical, line, cursor, gap.From, facing);
                    }

                    // Max stops an overlapping gap from moving the cursor backwards. Example: a
                    // side 0..10 with gaps 3..5 and 4..7 emits 0..3, moves the cursor to 5 and
                    // then 7, and the tail 7..10 is added below.
                    cursor = Mathf.Max(cursor, gap.To);
                }
            }

            if (cursor < to)
            {
                AddRun(floor, owner, vertical, line, cursor, to, facing);
            }
        }

        private static void AddRun(FloorData floor, int owner, bool vertical,
            int line, int a, int b, WallFacing facing)
        {
            var start = vertical ? new Vector2Int(line, a) : new Vector2Int(a, line);
            floor.Walls.Add(new WallRun(start, b - a, facing, owner));
        }
    }
}
