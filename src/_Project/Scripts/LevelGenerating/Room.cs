/*
 * Describes a rectangular room by grid position, width, length, room type, entrance, clipped flag
 * and exit list. Constructors that chain to the parameterless one start with an empty exit list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public class Room
    {
        public Vector2Int Position;

        public Room()
        {
            exits = new List<ExitsInRoomType>();
        }

        public Room(Vector2Int position, int width, int length, RoomType rt) : this()
        {
            Position = position;
            Width = width;
            Length = length;
            this.rt = rt;
        }

        public Room(Vector2Int position, int width, int length, RoomType rt, EntranceToRoomType entrance) : this()
        {
            Position = position;
            Width = width;
            Length = length;
            this.rt = rt;
            this.entrance = entrance;
        }
        public Room(int width, int length, RoomType rt) : this()
        {
            Width = width;
            Length = length;
            this.rt = rt;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so exits holds the very list passed in,
        /// shared with the caller.
        /// </summary>
        public Room(Vector2Int position, int width, int length, RoomType rt, bool isClipped, EntranceToRoomType entrance, List<ExitsInRoomType> exits)
        {
            Position = position;
            Width = width;
            Length = length;
            this.rt = rt;
            this.entrance = entrance;
            this.isClipped = isClipped;
            this.exits = exits;
        }

        public int Width { get; set; }
        public int Length { get; set; }
        public RoomType rt { get; set; }
        public EntranceToRoomType entrance { get; set; }
        public bool isClipped { get; set; }
        public List<ExitsInRoomType> exits { get; set; }

        /// <summary>
        /// Length runs along x and Width along y. Position (4, 2) with Width 6 and Length 10 gives
        /// center (9, 5).
        /// </summary>
        public Vector2 Center
        {
            get
            {
                return new Vector2(Position.x + Length / 2f, Position.y + Width / 2f);
            }
        }
    }
}
