/*
 * Builds one floor layout on a square tile grid. A start room is dropped in a random quadrant, a
 * random tree of rooms grows from it through corridor rooms, a lift room is attached to a deep
 * room, and unnamed rooms get random roles before the shell is built and spawned. _data, _parent,
 * _corridorOf and _curRooms are shared by every step, so ResetState must clear them before each
 * attempt. ReadSettings must run first because all geometry uses its tile values. Generate makes
 * up to 50 strict attempts, then up to 20 relaxed ones that prune leaves until the lift fits.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public class WallsGenerator : MonoBehaviour
    {
        /// <summary>
        /// maxRooms caps the rooms counted in _curRooms, start included; the lift is attached
        /// without this check, so a floor can hold maxRooms + 1.
        /// </summary>
        [Header("Генерация")]
        [SerializeField] int maxRooms = 15;
        /// <summary>
        /// After each new room, each of its non-back directions is skipped when Random.value
        /// exceeds this value, so 0.7 tries each direction about 70% of the time.
        /// </summary>
        [SerializeField, Range(0f, 1f)] float branchChance = 0.7f;
        /// <summary>
        /// Clearance around new rooms, in meters; it is converted to tiles and capped at the
        /// corridor length where it is used.
        /// </summary>
        [SerializeField] float roomMargin = 2f;
        [SerializeField] int floorsCount;
        
        // Rooms
        [SerializeField] int lengthWallMin;
        /// <summary>
        /// The side lengths below are in meters, and ReadSettings turns them into tiles; random
        /// room sides include lengthWallMax itself.
        /// </summary>
        [SerializeField] int lengthWallMax;
        [SerializeField] int lengthStartRoom;
        [SerializeField] int lengthLiftRoom;
        /// <summary>
        /// The lift's Length lies along X and its Width along Z; whichever is longer decides the
        /// sides the lift may be entered from.
        /// </summary>
        [SerializeField] int widthLiftRoom;
        /// <summary>
        /// Side of the square floor; InBounds keeps every lift inside 0 to this value on both axes.
        /// </summary>
        [SerializeField] int lengthFloor;
        [SerializeField] int corridorLength;
        [SerializeField] int corridorWigth;
        /// <summary>
        /// A strict attempt succeeds only when _curRooms, with start and lift included, reaches
        /// this count.
        /// </summary>
        [SerializeField] int minRoomCount;
        /// <summary>
        /// Compared with the lift's depth, which is its parent's depth plus one.
        /// </summary>
        [SerializeField] int _minDepthLiftRoom;
        /// <summary>
        /// Required distance in meters between the start and lift centers; ReadSettings scales it
        /// into tiles.
        /// </summary>
        [SerializeField] float _minDistanceStartLift;
    
        /// <summary>
        /// GameObjectA and GameObjectB are spawned only by SpawnMarkers, which runs when no
        /// shellSpawner is set.
        /// </summary>
        [SerializeField] GameObject GameObjectA;
        [SerializeField] GameObject GameObjectB;
        /// <summary>
        /// Moved to the start room's center once the first floor is generated.
        /// </summary>
        [SerializeField] GameObject Player;
        /// <summary>
        /// Optional; when it is null, the floor is shown with SpawnMarkers instead.
        /// </summary>
        [SerializeField] ShellSpawner shellSpawner;
        [SerializeField] RoomGeneratorRegistry roomGenerators;
        /// <summary>
        /// Lets the lift door slide off center along the lift's side; see LiftShifts.
        /// </summary>
        [SerializeField] bool liftDoorAnyPosition;

        // Предвычисленные мировые величины (в тайлах)
        int _wallMin, _wallMax, _startSize, _liftLen, _liftWid;
        /// <summary>
        /// _margin is rounded from roomMargin times PerMeter rather than going through FromMeters.
        /// </summary>
        int _floor, _corrLen, _corrWid, _margin;
        /// <summary>
        /// Kept as a float in tiles and compared with Vector2.Distance between room centers.
        /// </summary>
        float _minDist;

        /// <summary>
        /// Tree edge from each placed room or lift to its parent and the exit used; the start room
        /// is never a key, so it is never pruned.
        /// </summary>
        readonly Dictionary<Room, (Room prev, ExitsInRoomType dir)> _parent = new();
        /// <summary>
        /// The corridor created for each child, so pruning a child can remove its corridor too.
        /// </summary>
        readonly Dictionary<Room, Room> _corridorOf = new();

        /// <summary>
        /// Last generated floor; null until Generate runs.
        /// </summary>
        public FloorData Data => _data;
        FloorData _data;
        /// <summary>
        /// Counts the start room, the rooms and the lift, but not corridors.
        /// </summary>
        int _curRooms;

        /// <summary>
        /// The order is fixed here and shuffled with OrderBy(Random.value) wherever it is walked.
        /// </summary>
        static readonly ExitsInRoomType[] AllDirs =
        {
            ExitsInRoomType.XAxisP, ExitsInRoomType.XAxisN,
            ExitsInRoomType.ZAxisP, ExitsInRoomType.ZAxisN
        };

        // На замыкающий прямоугольник → узкие
        static readonly RoomType[] ClippedRoles =
            { RoomType.Laboratory, RoomType.Office, RoomType.Penthouse };

        // На обычный прямоугольник → широкие
        static readonly RoomType[] FullRoles =
            { RoomType.Storage, RoomType.SwitchboardRoom, RoomType.BoilerRoom };

    
        /// <summary>
        /// Generates floor 0 at startup; ReadSettings must come first, or every tile size is still
        /// zero.
        /// </summary>
        void Start()
        {
            ReadSettings();
            var genFloor = Generate(0);
            Vector2 centerStart = genFloor.Start.Center;
            Player.transform.position = LevelGrid.ToWorld(centerStart, 10);
        }

        /// <summary>
        /// Converts the inspector's meter values into the tile counts used by all later geometry.
        /// </summary>
        void ReadSettings()
        {
            _wallMin = LevelGrid.FromMeters(lengthWallMin);
            _wallMax = LevelGrid.FromMeters(lengthWallMax);
            _startSize = LevelGrid.FromMeters(lengthStartRoom);
            _liftLen = LevelGrid.FromMeters(lengthLiftRoom);
            _liftWid = LevelGrid.FromMeters(widthLiftRoom);
            _floor = LevelGrid.FromMeters(lengthFloor);
            _corrLen = LevelGrid.FromMeters(corridorLength);
            _corrWid = LevelGrid.FromMeters(corridorWigth);
            _margin = Mathf.RoundToInt(roomMargin * LevelGrid.PerMeter);
            _minDist = _minDistanceStartLift * LevelGrid.PerMeter;
        }

        /// <summary>
        /// Raises lengthWallMax to at least lengthWallMin and keeps minRoomCount at most maxRooms +
        /// 1, since the lift sits above the cap. The warning fires when the floor is shorter than
        /// start plus corridor plus the lift's longer side.
        /// </summary>
        void OnValidate()
        {
            lengthWallMax = Mathf.Max(lengthWallMax, lengthWallMin);
            minRoomCount = Mathf.Min(minRoomCount, maxRooms + 1);
            if (lengthFloor < lengthStartRoom + corridorLength + Mathf.Max(lengthLiftRoom, widthLiftRoom))
                Debug.LogWarning("lengthFloor слишком мал для старта + коридора + лифта");
        }

        void ResetState(int floorIndex)
        {
            // A fresh FloorData per attempt means a failed attempt leaves nothing behind.
            _data = FloorData.CreateGenerated(floorIndex, _floor);
            _parent.Clear();
            _corridorOf.Clear();
            _curRooms = 0;
        }

        public FloorData Generate(int floorIndex)
        {
            bool ok = false;

            // 1. Приоритетная попытка: строгие ограничения лифта и минимум комнат.
            for (int a = 0; a < 50 && !ok; a++)
            {
                // Every attempt rebuilds the floor from scratch.
                ResetState(floorIndex);
                CreateStartRoom();
                // The lift is attached before the count is checked; if the count is too low, the
                // whole attempt is discarded anyway.
                ok = TryAttachLift(true, _margin, _minDist) && _curRooms >= minRoomCount;
            }

            // 2. Надёжный fallback: отрезай листья до успеха.
            const int fallbackAttempts = 20;
            // Runs only when every strict attempt failed; ok skips it otherwise.
            for (int a = 0; a < fallbackAttempts && !ok; a++)
            {
                ResetState(floorIndex);
                CreateStartRoom();
                // PlaceElevator relaxes the lift limits and prunes leaves, and this pass drops the
                // minRoomCount check entirely.
                ok = PlaceElevator();
                if (ok)
                    Debug.LogWarning("Этаж собран в аварийном режиме: ограничения ослаблены");
            }

            // Generation continues even without a lift; roles, shell and spawning run on whatever
            // was built.
            if (!ok)
                Debug.LogError("Лифт не помещается: проверь размеры карты, лифта и коридора");

            // Runs after lift placement, and the lift's role is already set by then.
            AssignRoles();
            
            // The shell is built from the finished layout before the spawner reads it.
            ShellBuilder.Build(_data);
            if (shellSpawner != null)
            {
                var result = shellSpawner.Spawn(_data);
                // Room generators run only when the spawner returned a result.
                if (result != null && roomGenerators != null)
                    roomGenerators.Run(result, _data);
            }
            else
                SpawnMarkers();   // старая отладочная визуализация
            
            return _data;
        }

        // ---------------- Лифт ----------------

        void AssignRoles()
        {
            // ToList takes a snapshot before any role is written. Rooms cropped by FitRoom draw
            // uniformly from ClippedRoles, and all others from FullRoles.
            foreach (Room r in _data.UnassignedRooms.ToList())
            {
                var pool = r.isClipped ? ClippedRoles : FullRoles;
                r.rt = pool[Random.Range(0, pool.Length)];
            }
        }
        
        void SpawnMarkers()
        {
            // Debug view: one GameObjectA below the origin, and a GameObjectB on each of the four
            // corners of every room in _data.Rooms.
            Instantiate(GameObjectA, new Vector3(0, -1, 0), Quaternion.identity);
            
            foreach (var r in _data.Rooms)
            {
                Vector2Int p = r.Position;
                Instantiate(GameObjectB, LevelGrid.ToWorld(new Vector2Int(p.x, p.y)),               Quaternion.identity);
                Instantiate(GameObjectB, LevelGrid.ToWorld(new Vector2Int(p.x + r.Length, p.y)),    Quaternion.identity);
                Instantiate(GameObjectB, LevelGrid.ToWorld(new Vector2Int(p.x + r.Length, p.y + r.Width)), Quaternion.identity);
                Instantiate(GameObjectB, LevelGrid.ToWorld(new Vector2Int(p.x, p.y + r.Width)),     Quaternion.identity);
            }
        }

        // Ограничения ослабляются по шагам; последний margin 0 разрешает
        // стену лифта вплотную к другой комнате. Если места нет — отрезаем
        // случайный лист дерева и пробуем снова.
        bool PlaceElevator()
        {
            // Each pass tries four levels, strictest first: depth limit on, then off, then no
            // distance limit, then zero margin. Pruning a leaf can free space, and the loop ends
            // once no child room remains.
            do
            {
                if (TryAttachLift(true, _margin, _minDist)) return true;
                if (TryAttachLift(false, _margin, _minDist)) return true;
                if (TryAttachLift(false, _margin, 0f)) return true;
                if (TryAttachLift(false, 0, 0f)) return true;
            }
            while (PruneRandomLeaf());
            return false;
        }

        ExitsInRoomType[] LiftEntryDirs()
        {
            // The door goes on the longer side: Length 8 and Width 4 is entered from the Z sides,
            // so the corridor meets the 8-tile wall. Equal sides allow all four directions.
            if (_liftLen > _liftWid) return new[] { ExitsInRoomType.ZAxisP, ExitsInRoomType.ZAxisN };
            if (_liftWid > _liftLen) return new[] { ExitsInRoomType.XAxisP, ExitsInRoomType.XAxisN };
            return AllDirs;
        }

        // Дверь по центру; при liftDoorAnyPosition — ещё все смещения от центра.
        IEnumerable<int> LiftShifts(ExitsInRoomType dir)
        {
            // The centered door is yielded first, so it is always tried before any shift.
            yield return 0;
            if (!liftDoorAnyPosition) yield break;

            int orth = dir == ExitsInRoomType.XAxisP || dir == ExitsInRoomType.XAxisN ? _liftWid : _liftLen;
            // Largest shift that keeps the corridor within the lift's side: width 10 and corridor
            // 4 give 3, yielding 0, 1, -1, 2, -2, 3, -3.
            int max = (orth - _corrWid) / 2;
            for (int s = 1; s <= max; s++)
            {
                yield return s;
                yield return -s;
            }
        }

        bool TryAttachLift(bool requireMinDepth, int margin, float minDistance)
        {
            Room start = _data.Start;
            if (start == null) return false;
            // Candidate parents are ordered deepest first, with ties broken by greatest distance
            // from start, so the lift lands far along the tree when it can. ToList fixes this
            // order before any room is added.
            foreach (var p in _data.Depth.Keys
                                   .OrderByDescending(r => _data.Depth[r])
                                   .ThenByDescending(r => (r.Center - start.Center).sqrMagnitude)
                                   .ToList())
            {
                int d = _data.Depth[p] + 1;
                if (requireMinDepth && d < _minDepthLiftRoom) continue;
                // Directions are shuffled for each parent, and a side that already has an exit is
                // skipped.
                foreach (ExitsInRoomType dir in LiftEntryDirs().OrderBy(_ => Random.value))
                {
                    if (p.exits.Contains(dir)) continue;
                    // X exits shift the door along Z, and Z exits shift it along X.
                    bool vertical = dir == ExitsInRoomType.XAxisP || dir == ExitsInRoomType.XAxisN;
                    foreach (int s in LiftShifts(dir))
                    {
                        Room lift = new Room { Length = _liftLen, Width = _liftWid };
                        // Centers the lift on the corridor's far end, then applies the shift.
                        PlaceByEntry(EntryPoint(p, dir), dir, lift);
                        lift.Position += vertical ? new Vector2Int(0, s) : new Vector2Int(s, 0);
                        // A minDistance of 0 turns this check off.
                        if (minDistance > 0f && Vector2.Distance(lift.Center, start.Center) < minDistance)
                            continue;

                        if (!CanPlaceLift(p, lift, dir, margin)) continue;

                        // The lift is committed only after every check passes: it gets no exits,
                        // its entrance is opposite the parent's exit, and its parent link and
                        // corridor are recorded so pruning can undo it.
                        lift.rt = RoomType.Lift;
                        lift.exits = new List<ExitsInRoomType>();
                        lift.entrance = ToEntrance(dir);
                        lift.isClipped = false;
                        _data.AddRoom(lift, d);
                        _parent[lift] = (p, dir);
                        _corridorOf[lift] = CreateCorridor(p, dir);
                        p.exits.Add(dir);
                        _curRooms++;
                        return true;
                    }
                }
            }
            return false;
        }

        bool CanPlaceLift(Room parent, Room lift, ExitsInRoomType dir, int margin)
        {
            // The lift must lie inside the floor and its corridor must touch no room. The lift
            // rect, grown by a margin capped at corridor length, may touch no room except its
            // parent.
            if (!InBounds(lift)) return false;
            if (!IsAreaFree(CorridorRect(parent, dir))) return false;
            return IsAreaFree(Inflate(RoomRect(lift), Mathf.Min(margin, _corrLen)), parent);
        }

        bool PruneRandomLeaf()
        {
            // A leaf is any child room that is nobody's parent; when only start is left there are
            // no keys, and the method returns false.
            var parentsSet = new HashSet<Room>(_parent.Values.Select(v => v.prev));
            var leaves = _parent.Keys.Where(r => !parentsSet.Contains(r)).ToList();
            if (leaves.Count == 0) return false;

            Room leaf = leaves[Random.Range(0, leaves.Count)];
            var (prev, dir) = _parent[leaf];
            // Undoes TryPlaceRoom or TryAttachLift: it removes the room and its corridor, frees
            // the parent's exit so that side can be retried, and lowers the count.
            _data.Remove(leaf);
            if (_corridorOf.TryGetValue(leaf, out Room corr)) { _data.Remove(corr); _corridorOf.Remove(leaf); }
            prev.exits.Remove(dir);
            _parent.Remove(leaf);
            _curRooms--;
            return true;
        }

        static void PlaceByEntry(Vector2Int e, ExitsInRoomType dir, Room n)
        {
            // e is the corridor's far end, and the room is centered on it across the entry axis:
            // XAxisP with e = (20, 10) and Width 6 gives Position (20, 7).
            switch (dir)
            {
                case ExitsInRoomType.XAxisP: n.Position = new Vector2Int(e.x,              e.y - n.Width / 2);  break;
                case ExitsInRoomType.XAxisN: n.Position = new Vector2Int(e.x - n.Length,   e.y - n.Width / 2);  break;
                case ExitsInRoomType.ZAxisP: n.Position = new Vector2Int(e.x - n.Length / 2, e.y);              break;
                default:                     n.Position = new Vector2Int(e.x - n.Length / 2, e.y - n.Width);    break;
            }
        }

        // ---------------- Геометрия (всё в тайлах) ----------------

        bool InBounds(Room r) =>
            r.Position.x >= 0 && r.Position.y >= 0 &&
            r.Position.x + r.Length <= _floor &&
            r.Position.y + r.Width  <= _floor;

        /// <summary>
        /// Clears the lowest bit, rounding non-negative values down to even: 7 becomes 6, and 8
        /// stays 8.
        /// </summary>
        static int Even(int v) => v & ~1;

        /// <summary>
        /// Any value other than the first three, Null included, maps to ZAxisP.
        /// </summary>
        static ExitsInRoomType Opposite(ExitsInRoomType d) => d switch
        {
            ExitsInRoomType.XAxisP => ExitsInRoomType.XAxisN,
            ExitsInRoomType.XAxisN => ExitsInRoomType.XAxisP,
            ExitsInRoomType.ZAxisP => ExitsInRoomType.ZAxisN,
            _ => ExitsInRoomType.ZAxisP
        };

        /// <summary>
        /// A new room's entrance is the side facing back along the parent's exit, so exit XAxisP
        /// gives entrance XAxisN.
        /// </summary>
        static EntranceToRoomType ToEntrance(ExitsInRoomType d) => d switch
        {
            ExitsInRoomType.XAxisP => EntranceToRoomType.XAxisN,
            ExitsInRoomType.XAxisN => EntranceToRoomType.XAxisP,
            ExitsInRoomType.ZAxisP => EntranceToRoomType.ZAxisN,
            _ => EntranceToRoomType.ZAxisP
        };

        /// <summary>
        /// Length runs along x, and Width along y, the floor's Z axis.
        /// </summary>
        static RectInt RoomRect(Room r) => new(r.Position.x, r.Position.y, r.Length, r.Width);
        /// <summary>
        /// Grows a rect by m on every side: (5, 5, 4, 4) with m = 2 becomes (3, 3, 8, 8).
        /// </summary>
        static RectInt Inflate(RectInt r, int m) => new(r.x - m, r.y - m, r.width + 2 * m, r.height + 2 * m);

        /// <summary>
        /// The corridor starts flush at the parent's wall, runs _corrLen outward and is centered
        /// across that wall. A parent at (0, 0), 10 by 8, with XAxisP, length 4 and width 2 gives
        /// (10, 3, 4, 2).
        /// </summary>
        RectInt CorridorRect(Room prev, ExitsInRoomType dir) => dir switch
        {
            ExitsInRoomType.XAxisP => new RectInt(prev.Position.x + prev.Length,
                                                  prev.Position.y + (prev.Width - _corrWid) / 2, _corrLen, _corrWid),
            ExitsInRoomType.XAxisN => new RectInt(prev.Position.x - _corrLen,
                                                  prev.Position.y + (prev.Width - _corrWid) / 2, _corrLen, _corrWid),
            ExitsInRoomType.ZAxisP => new RectInt(prev.Position.x + (prev.Length - _corrWid) / 2,
                                                  prev.Position.y + prev.Width, _corrWid, _corrLen),
            _ => new RectInt(prev.Position.x + (prev.Length - _corrWid) / 2,
                             prev.Position.y - _corrLen, _corrWid, _corrLen)
        };

        /// <summary>
        /// Center of the corridor's far end, on the parent's center line; the same example gives
        /// (14, 4).
        /// </summary>
        Vector2Int EntryPoint(Room prev, ExitsInRoomType dir) => dir switch
        {
            ExitsInRoomType.XAxisP => new Vector2Int(prev.Position.x + prev.Length + _corrLen, prev.Position.y + prev.Width / 2),
            ExitsInRoomType.XAxisN => new Vector2Int(prev.Position.x - _corrLen,               prev.Position.y + prev.Width / 2),
            ExitsInRoomType.ZAxisP => new Vector2Int(prev.Position.x + prev.Length / 2, prev.Position.y + prev.Width + _corrLen),
            _ => new Vector2Int(prev.Position.x + prev.Length / 2, prev.Position.y - _corrLen)
        };

        bool IsAreaFree(RectInt rect, Room ignore = null)
        {
            // Linear scan of all rooms; callers pass the parent as ignore so a child's grown rect
            // does not clash with its own parent.
            foreach (Room r in _data.Rooms)
                if (ReferenceEquals(r, ignore) == false && rect.Overlaps(RoomRect(r)))
                    return false;
            return true;
        }

        // ---------------- Коридор (capsule-комната) ----------------

        Room CreateCorridor(Room prev, ExitsInRoomType dir)
        {
            // The corridor is itself a Room of type Corridor, whose one exit is the parent's exit
            // direction; it is stored through AddCorridor, not AddRoom.
            RectInt c = CorridorRect(prev, dir);
            var room = new Room(c.position, c.height, c.width, RoomType.Corridor, false,
                                ToEntrance(dir), new List<ExitsInRoomType> { dir });
            _data.AddCorridor(room);
            return room;
        }

        // ---------------- Комнаты ----------------

        // Обрезает комнату по границам этажа (чётные размеры) и ставит её у входа.
        // false — если какая-либо сторона стала меньше wallMin.
        bool FitRoom(Room prev, Room n, ExitsInRoomType dir, out bool shrunk)
        {
            // The room is measured from the corridor's far end. Along the entry axis it may reach
            // the floor edge; across it, it may span twice the distance to the nearer edge so it
            // stays centered.
            Vector2Int entry = EntryPoint(prev, dir);
            int origL = n.Length, origW = n.Width;

            // Вход по X → длина; размах по Z (x2 от центра).
            if (dir == ExitsInRoomType.XAxisP || dir == ExitsInRoomType.XAxisN)
            {
                int toBound = dir == ExitsInRoomType.XAxisP ? _floor - entry.x : entry.x;
                int space = 2 * Mathf.Min(entry.y, _floor - entry.y);

                // Even sizes make the halving in the position exact. With floor 40, XAxisP, entry
                // (30, 10) and a 16 by 24 room, Length becomes min(16, 10) = 10, Width min(24, 20)
                // = 20, and Position (30, 0).
                n.Length = Even(Mathf.Min(n.Length, toBound));
                n.Width  = Even(Mathf.Min(n.Width, space));

                int x = dir == ExitsInRoomType.XAxisP ? entry.x : entry.x - n.Length;
                n.Position = new Vector2Int(x, entry.y - n.Width / 2);
            }
            else // вход по Z → ширина; размах по X от центра.
            {
                int toBound = dir == ExitsInRoomType.ZAxisP ? _floor - entry.y : entry.y;
                int space = 2 * Mathf.Min(entry.x, _floor - entry.x);

                n.Width  = Even(Mathf.Min(n.Width, toBound));
                n.Length = Even(Mathf.Min(n.Length, space));

                // For ZAxisN the room lies below the entry, so it starts Width tiles before it.
                int z = dir == ExitsInRoomType.ZAxisP ? entry.y : entry.y - n.Width;
                n.Position = new Vector2Int(entry.x - n.Length / 2, z);
            }

            // Rounding an odd size down also counts as shrinking, not only clipping at an edge.
            shrunk = n.Length != origL || n.Width != origW;
            // In the example above, a wallMin of 12 rejects the room because Length became 10.
            return n.Length >= _wallMin && n.Width >= _wallMin;
        }

        bool TryPlaceRoom(Room prevRoom, ExitsInRoomType dir)
        {
            // Stops growth at maxRooms; the null check also covers recursive calls.
            if (prevRoom == null || _curRooms >= maxRooms) return false;

            Room n = GenerateRandomRoom();
            // Undefined until AssignRoles picks a role.
            n.rt = RoomType.Undefined;
            n.exits = new List<ExitsInRoomType>();
            n.entrance = ToEntrance(dir);

            // FitRoom has already moved and resized n, so a failed room is simply dropped.
            if (!FitRoom(prevRoom, n, dir, out bool shrunk)) return false;
            n.isClipped = shrunk;

            // Новая комната не должна наезжать на старую.
            // Отступ между соседями, не только от коридора.
            RectInt roomRect = Inflate(RoomRect(n), Mathf.Min(_margin, _corrLen));
            // The parent is ignored because the grown rect reaches back toward it across the
            // corridor gap.
            if (!IsAreaFree(roomRect, prevRoom)) return false;

            RectInt corridorRect = CorridorRect(prevRoom, dir);
            // The corridor is checked separately, against all rooms with none ignored.
            if (!IsAreaFree(corridorRect)) return false;

            // Registers the room with its depth, then the parent link, the corridor and the count,
            // which is the same set PruneRandomLeaf undoes.
            _data.AddRoom(n, _data.Depth[prevRoom] + 1);
            _parent[n] = (prevRoom, dir);
            _corridorOf[n] = CreateCorridor(prevRoom, dir);
            _curRooms++;

            // Если такого выхода в комнате ещё нет, добавляем его
            if (prevRoom.exits.Contains(dir) == false)
                prevRoom.exits.Add(dir);

            // Depth-first growth: each new room tries, in random order, its three sides other than
            // the one facing its parent, and recursion stops at maxRooms or where nothing fits.
            foreach (ExitsInRoomType d in AllDirs.OrderBy(_ => Random.value))
            {
                if (d == Opposite(dir)) continue;
                if (Random.value > branchChance) continue;
                TryPlaceRoom(n, d); // может не удаться — это нормально
            }

            // Success means this room was placed, whether or not any branch grew from it.
            return true;
        }
        
        Room GenerateRandomRoom()
        {
            // Integer Random.Range excludes its upper bound, hence the +1; the meters are then
            // converted to tiles.
            int lenM = Random.Range(lengthWallMin, lengthWallMax + 1);
            int widM = Random.Range(lengthWallMin, lengthWallMax + 1);

            return new Room
            {
                Length = LevelGrid.FromMeters(lenM),
                Width  = LevelGrid.FromMeters(widM),
            };
        }

        void CreateStartRoom()
        {
            ExitsInRoomType firstDir;
            int x, z;
            // rollOfRegion picks one of four quadrant cases with equal chance; in each, the first
            // exit points toward the floor's interior.
            float rollOfRegion = Random.value;

            Room start = new Room(_startSize, _startSize, RoomType.Start);
            start.exits    = new List<ExitsInRoomType>();
            start.entrance = EntranceToRoomType.Null;

            const float q = 0.25f;
            if (rollOfRegion < q * 1)
            {
                // With floor 40 and start size 6, x is 0 to 13. If x ≤ 4, the room ends in the
                // first quarter and leaves along +X with z 0 to 13; otherwise it leaves along +Z
                // with z 0 to 3.
                x = Random.Range(0, _floor / 2 - _startSize);
                if (x + _startSize <= _floor / 4)
                {
                    firstDir = ExitsInRoomType.XAxisP;
                    z = Random.Range(0, _floor / 2 - _startSize);
                }
                else
                {
                    firstDir = ExitsInRoomType.ZAxisP;
                    z = Random.Range(0, _floor / 4 - _startSize);
                }
            }
            else if (rollOfRegion < q * 2)
            {
                x = Random.Range(_floor / 2, _floor - _startSize);
                if (x + _startSize <= _floor * 3 / 4)
                {
                    firstDir = ExitsInRoomType.ZAxisP;
                    z = Random.Range(0, _floor / 4 - _startSize);
                }
                else
                {
                    firstDir = ExitsInRoomType.XAxisN;
                    z = Random.Range(0, _floor / 2 - _startSize);
                }
            }
            else if (rollOfRegion < q * 3)
            {
                x = Random.Range(_floor / 2, _floor - _startSize);
                if (x + _startSize <= _floor * 3 / 4)
                {
                    firstDir = ExitsInRoomType.ZAxisN;
                    z = Random.Range(_floor * 3 / 4, _floor - _startSize);
                }
                else
                {
                    firstDir = ExitsInRoomType.XAxisN;
                    z = Random.Range(_floor / 2, _floor - _startSize);
                }
            }
            else
            {
                x = Random.Range(0, _floor / 2 - _startSize);
                if (x + _startSize <= _floor / 4)
                {
                    firstDir = ExitsInRoomType.XAxisP;
                    z = Random.Range(_floor / 2, _floor - _startSize);
                }
                else
                {
                    firstDir = ExitsInRoomType.ZAxisN;
                    z = Random.Range(_floor * 3 / 4, _floor - _startSize);
                }
            }

            start.Position = new Vector2Int(x, z);
            // The start room has depth 0 and is counted as the first room.
            _data.AddRoom(start, 0);
            _curRooms = 1;

            // Only one child is grown from start here: the preferred direction, or else the others
            // in random order until one works. If none fits, the floor is left with only the start
            // room.
            if (TryPlaceRoom(start, firstDir)) return;
            foreach (ExitsInRoomType d in AllDirs.Where(e => e != firstDir).OrderBy(_ => Random.value))
            {
                if (TryPlaceRoom(start, d)) return;
            }
        }

        // ---------------- Визуализация ----------------

        void OnDrawGizmos()
        {
            // Nothing to draw before the first Generate.
            if (_data == null) return;
            foreach (Room r in _data.Rooms)
            {
                Gizmos.color = r.rt switch
                {
                    RoomType.Start          => Color.green,
                    RoomType.Corridor       => Color.yellow,
                    RoomType.Lift           => Color.rebeccaPurple,
                    RoomType.Laboratory     => Color.white,
                    RoomType.Office         => Color.blue,
                    RoomType.Penthouse      => Color.magenta,
                    RoomType.Storage        => new Color(1f, 0.5f, 0f),
                    RoomType.SwitchboardRoom=> Color.red,
                    RoomType.BoilerRoom     => Color.gray,
                    _                       => Color.cyan
                };
                Vector3 p = LevelGrid.ToWorld(r.Center);
                // Length is scaled along world X and Width along Z by LevelGrid.Module.
                Gizmos.DrawWireCube(p, new Vector3(r.Length * LevelGrid.Module, 0.1f, r.Width * LevelGrid.Module));
            }
            // стены — тонкие линии
            Gizmos.color = Color.black;
            foreach (WallRun w in _data.Walls)
            {
                // Walls on a Z side run along X and all others along Z, each from Start for Length
                // tiles.
                bool onZ = w.Facing == WallFacing.ZP || w.Facing == WallFacing.ZN;
                Vector2Int end = w.Start + (onZ ? new Vector2Int(w.Length, 0) : new Vector2Int(0, w.Length));
                Gizmos.DrawLine(LevelGrid.ToWorld(w.Start, 1f), LevelGrid.ToWorld(end, 1f));
            }
        }
    }
}
