/*
 * Checks the level generator end to end. A test loads the scene through SceneTest, sometimes with
 * a beforeStart callback that edits private fields via GameScene.Set, then reads the built
 * FloorData from Scene.Floor and the spawned objects from EngineLoop.SceneObjects. Rooms,
 * corridors and wall runs are compared with the RoomView objects made from them, with their theme
 * materials, lamps and colliders, and with where the player lands. Other tests build a FloorData
 * by hand to pin ShellBuilder's wall cuts and FloorData's bookkeeping, or force fallbacks and read
 * the log text that Captured returns.
 */
using System.Collections.Generic;
using System.Linq;
using _Project.Scripts.LevelGenerating;
using UnityEngine;
using Xunit;

public class FloorTests : SceneTest
{
    /// <summary>
    /// Length goes on x and Width on y. Unity's RectInt.Overlaps is strict, so rooms that only
    /// share an edge line (one ending at x 8, the next starting at 8) pass the pairwise check
    /// below.
    /// </summary>
    private static RectInt Rect(Room r) => new RectInt(r.Position.x, r.Position.y, r.Length, r.Width);

    /// <summary>
    /// The match is exact, so prefab copies must be asked for by their full "(Clone)" name.
    /// </summary>
    private static IEnumerable<GameObject> Named(string name) => EngineLoop.SceneObjects.Where(o => o.name == name);

    [Fact]
    public void GeneratesAThemedFloorAndDropsThePlayerAboveTheStart()
    {
        Load();
        FloorData floor = Scene.Floor;
        Room[] rooms = floor.PlayableRooms.ToArray();

        Assert.Single(floor.OfType(RoomType.Start));
        Assert.Single(floor.OfType(RoomType.Lift));
        Assert.Empty(floor.UnassignedRooms);
        Assert.InRange(rooms.Length, 6, 16);
        // Corridors number one fewer than playable rooms, the count of links a tree joining them
        // all would have; with 6 rooms that is 5 corridors.
        Assert.Equal(rooms.Length - 1, floor.Corridors.Count());
        Assert.All(floor.Rooms, r => Assert.True(r.Position.x >= 0 && r.Position.y >= 0
            && r.Position.x + r.Length <= 80 && r.Position.y + r.Width <= 80));
        for (int i = 0; i < floor.Rooms.Count; i++)
            for (int j = i + 1; j < floor.Rooms.Count; j++)
                Assert.False(Rect(floor.Rooms[i]).Overlaps(Rect(floor.Rooms[j])));

        // Each corridor joins two rooms, and no room wall closes its two ends.
        foreach (Room c in floor.Corridors)
        {
            // The first exit gives the corridor's axis. The two ends are its edges across that
            // axis, and from..to is its span on the other axis. For a corridor at x 8..14, z 3..5
            // along X, the ends are 8 and 14 and the span is 3..5.
            bool alongX = c.exits[0] is ExitsInRoomType.XAxisP or ExitsInRoomType.XAxisN;
            int[] ends = alongX ? new[] { c.Position.x, c.Position.x + c.Length } : new[] { c.Position.y, c.Position.y + c.Width };
            int from = alongX ? c.Position.y : c.Position.x;
            int to = from + (alongX ? c.Width : c.Length);
            foreach (int line in ends)
            {
                // Exactly one playable room must have an edge on that end line and cover the
                // corridor's whole cross span. Corridors are excluded by using rooms rather than
                // floor.Rooms.
                Assert.Single(rooms, r => alongX
                    ? (r.Position.x == line || r.Position.x + r.Length == line) && r.Position.y <= from && r.Position.y + r.Width >= to
                    : (r.Position.y == line || r.Position.y + r.Width == line) && r.Position.x <= from && r.Position.x + r.Length >= to);
                // The overlap test is strict. A run from z 0 of length 3 ends at 3 = from, so 0 +
                // 3 > 3 fails and it does not count as closing a 3..5 opening.
                Assert.DoesNotContain(floor.Walls, w => floor.Rooms[w.RoomIndex].rt != RoomType.Corridor
                    && (w.Facing is WallFacing.XP or WallFacing.XN) == alongX
                    && (alongX ? w.Start.x : w.Start.y) == line
                    && (alongX ? w.Start.y : w.Start.x) < to && (alongX ? w.Start.y : w.Start.x) + w.Length > from);
            }
        }

        RoomView[] views = EngineLoop.SceneObjects.Select(o => o.GetComponent<RoomView>()).Where(v => v != null).ToArray();
        Assert.Equal(floor.Rooms.Count, views.Length);
        // The totals match, so each wall run gets exactly one renderer across all views.
        Assert.Equal(floor.Walls.Count, views.Sum(v => v.WallRenderers.Count));
        int ground = LayerMask.NameToLayer("Ground");
        foreach (RoomView view in views)
        {
            Renderer floorPlane = Assert.Single(view.FloorRenderers);
            Assert.Equal(ground, floorPlane.gameObject.layer);
            // The floor's box collider is what the physics step lets bodies stand on. The ceiling
            // carries none, so nothing bumps into it.
            Assert.NotNull(floorPlane.GetComponent<BoxCollider>());
            Assert.Null(Assert.Single(view.CeilingRenderers).GetComponent<BoxCollider>());

            // Any type the registry gives no theme of its own falls to "Concrete". The registry
            // fallback test below expects the same name.
            string theme = view.Data.rt switch
            {
                RoomType.Start => "Lobby", RoomType.Lift => "Lift", RoomType.Corridor => "Corridor", _ => "Concrete"
            };
            Assert.Equal(theme + " floor", floorPlane.sharedMaterial.name);
            Assert.All(view.WallRenderers, w => Assert.Equal(theme + " wall", w.sharedMaterial.name));
            Assert.Equal(theme + " ceiling", view.CeilingRenderers[0].sharedMaterial.name);
        }

        // The 4 m square start room under 3 m lamp spacing gets 2 by 2 lamps, centred in their cells.
        RoomView start = views.Single(v => v.Data.rt == RoomType.Start);
        Light[] lamps = start.GetComponentsInChildren<Light>();
        Assert.Equal(4, lamps.Length);
        // Two cells across 4 m are 2 m wide, so the first lamp's centre sits 1 m in on x and z and
        // 2.7 m above the room origin.
        Assert.Contains(lamps, l => l.transform.position == start.OriginMeters + new Vector3(1f, 2.7f, 1f));

        // The same grid-to-world mapping, with 10 as its second argument, gives the spawn point
        // above the start room's centre.
        Assert.Equal(LevelGrid.ToWorld(floor.Start.Center, 10f), Scene.PlayerObject.transform.position);
    }

    [Fact]
    public void ShellBuilderCutsOpeningsWhereACorridorMeetsRooms()
    {
        var floor = FloorData.CreateGenerated(0, 80);
        // Layout in grid cells: start room x 0..8, z 0..8; X corridor x 8..14, z 3..5; office x
        // 14..22, z 0..8; Z corridor x 3..5, z 8..14. Room indices in the runs below follow this
        // order of Add calls.
        floor.AddRoom(new Room(new Vector2Int(0, 0), 8, 8, RoomType.Start), 0);
        floor.AddCorridor(new Room(new Vector2Int(8, 3), 2, 6, RoomType.Corridor, false, EntranceToRoomType.XAxisN,
            new List<ExitsInRoomType> { ExitsInRoomType.XAxisP }));
        floor.AddRoom(new Room(new Vector2Int(14, 0), 8, 8, RoomType.Office), 1);
        // With no exits a corridor runs along its longer side, here Z.
        floor.AddCorridor(new Room(new Vector2Int(3, 8), 6, 2, RoomType.Corridor));

        ShellBuilder.Build(floor);
        // A second build must give the same runs as the first. If walls were appended each time,
        // every expected string would hold each run twice.
        ShellBuilder.Build(floor);

        string Runs(int room) => string.Join(" ", floor.Walls.Where(w => w.RoomIndex == room)
            .Select(w => $"{w.Facing}@{w.Start.x},{w.Start.y}+{w.Length}"));
        // The +Z side is split into x 0..3 and 5..8, and the +X side into z 0..3 and 5..8. This
        // leaves 2-cell openings where the Z and X corridors meet the start room.
        Assert.Equal("ZP@0,0+8 ZN@0,8+3 ZN@5,8+3 XP@0,0+8 XN@8,0+3 XN@8,5+3", Runs(0));
        // A corridor keeps only its two side walls; both ends stay open.
        Assert.Equal("ZP@8,3+6 ZN@8,5+6", Runs(1));
        Assert.Equal("ZP@14,0+8 ZN@14,8+8 XP@14,0+3 XP@14,5+3 XN@22,0+8", Runs(2));
        Assert.Equal("XP@3,8+6 XN@5,8+6", Runs(3));
    }

    [Fact]
    public void FloorDataTracksStartLiftAndDepth()
    {
        var floor = FloorData.CreateGenerated(2, 80);
        var start = new Room(8, 8, RoomType.Start);
        var lift = new Room(6, 8, RoomType.Lift);
        var corridor = new Room(4, 6, RoomType.Corridor);
        floor.AddRoom(start, 0);
        floor.AddRoom(lift, 3);
        floor.AddCorridor(corridor);

        Assert.Same(start, floor.Start);
        Assert.Same(lift, floor.Lift);
        // The second argument of AddRoom is the depth read back here. A corridor added through
        // AddCorridor has none, so it reads -1.
        Assert.Equal(3, floor.GetDepth(lift));
        Assert.Equal(-1, floor.GetDepth(corridor));

        floor.Remove(lift);
        Assert.Null(floor.Lift);
        Assert.Equal(-1, floor.GetDepth(lift));
        Assert.Same(start, floor.Start);

        floor.Walls.Add(new WallRun(new Vector2Int(0, 0), 4, WallFacing.XP, 0));
        // Clear drops rooms, walls and the Start and Lift references, but the index given at
        // creation (2) survives.
        floor.Clear();
        Assert.Null(floor.Start);
        Assert.Empty(floor.Rooms);
        Assert.Empty(floor.Walls);
        Assert.Equal(2, floor.Index);
    }

    [Fact]
    public void RegistryFallsBackToTheDefaultThemeForAnEntryWithoutOne()
    {
        // A Lift entry with a null theme is put ahead of the registry's own entries. The lift room
        // then getting Concrete shows the null entry is used and falls back to the default, rather
        // than the next Lift entry being taken.
        Load(beforeStart: s => GameScene.Get<List<ThemeEntry>>(s.Registry, "themes")
            .Insert(0, new ThemeEntry { type = RoomType.Lift, theme = null }));

        RoomView lift = EngineLoop.SceneObjects.Select(o => o.GetComponent<RoomView>()).Single(v => v != null && v.Data.rt == RoomType.Lift);
        Assert.Equal("Concrete floor", lift.FloorRenderers[0].sharedMaterial.name);
    }

    [Fact]
    public void RelaxedFallbackPlacesTheLiftWhenTheStrictPassCannot()
    {
        // A minimum lift depth of 50 is set, which the strict pass is expected not to meet. The
        // log must then show the generator's fallback message, with a lift still placed and no
        // room left unassigned.
        string log = Captured(() => Load(beforeStart: s => GameScene.Set(s.Generator, "_minDepthLiftRoom", 50)));

        Assert.Contains("аварийном режиме", log);
        Assert.NotNull(Scene.Floor.Lift);
        Assert.Empty(Scene.Floor.UnassignedRooms);
    }

    [Fact]
    public void WithoutAShellSpawnerItPlacesMarkers()
    {
        Load(beforeStart: s => GameScene.Set(s.Generator, "shellSpawner", null));

        Assert.Single(Named("MarkerA(Clone)"));
        // Without a shell spawner, one MarkerA is placed for the floor and four MarkerB per room,
        // and no RoomView is made.
        Assert.Equal(4 * Scene.Floor.Rooms.Count, Named("MarkerB(Clone)").Count());
        Assert.DoesNotContain(EngineLoop.SceneObjects, o => o.GetComponent<RoomView>() != null);
    }

    [Fact]
    public void AMissingPlanePrefabSpawnsNoShell()
    {
        string log = Captured(() => Load(beforeStart: s => GameScene.Set(s.Spawner, "planePrefab", null)));

        Assert.Contains("Error: ShellSpawner", log);
        // With no plane prefab, an error is logged and no views or lamps appear. The wall runs are
        // still computed into FloorData.
        Assert.NotEmpty(Scene.Floor.Walls);
        Assert.DoesNotContain(EngineLoop.SceneObjects, o => o.GetComponent<RoomView>() != null || o.GetComponent<Light>() != null);
    }

    [Fact]
    public void GizmosDrawABoxPerRoomAndALinePerWall()
    {
        Load();

        Assert.Equal(Scene.Floor.Rooms.Count, Gizmos.Drawn.Count(d => d.shape == "cube"));
        Assert.Equal(Scene.Floor.Walls.Count, Gizmos.Drawn.Count(d => d.shape == "line"));
        // The start room's cube is green, centred on its grid centre, sized 4 by 0.1 by 4 to match
        // the 4 m square start room.
        Assert.Contains(Gizmos.Drawn, d => d.shape == "cube" && d.color == Color.green
            && d.a == LevelGrid.ToWorld(Scene.Floor.Start.Center) && d.b == new Vector3(4f, 0.1f, 4f));
    }

    [Fact]
    public void OnValidateRaisesTheLargestWallAndWarnsOfASmallFloor()
    {
        string log = Captured(() => Load(beforeStart: s =>
        {
            GameScene.Set(s.Generator, "lengthWallMax", 2);
            GameScene.Set(s.Generator, "lengthFloor", 9);
        }));

        // A largest wall length of 2 is raised to 4 by validation. A floor length of 9 only warns
        // and is not changed by the shown assertions.
        Assert.Equal(4, GameScene.Get<int>(Scene.Generator, "lengthWallMax"));
        Assert.Contains("Warning: lengthFloor слишком мал", log);
    }

    [Fact]
    public void BootstrapperSetsFrameRateAndScreen()
    {
        Load();

        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(300, Application.targetFrameRate);
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
    }

    [Fact]
    public void TheFirstSingletonStaysAndLevelManagerKeepsRooms()
    {
        Load();
        var second = new GameObject("LevelManager 2").AddComponent<LevelManager>();
        Run("1");

        // One frame after the duplicate is added, it compares equal to null, as Unity reports a
        // destroyed object. LevelManager.Instance is still the scene's own manager.
        Assert.True(second == null);
        Assert.Same(Scene.Levels, LevelManager.Instance);
        var room = new Room(4, 4, RoomType.Office);
        LevelManager.Instance.AddRoom(room);
        Assert.Same(room, LevelManager.Instance.GetLastRoom());
        // GetRooms hands back the static Rooms list itself, not a copy.
        Assert.Same(LevelManager.Rooms, LevelManager.Instance.GetRooms());
    }
}
