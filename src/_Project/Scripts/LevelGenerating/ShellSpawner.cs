/*
 * Builds the visible shell of one floor from a single plane prefab, scaled and rotated into
 * floors, ceilings and walls. Spawn creates a root object, then gives each room a child with a
 * RoomView, a floor plane with a collider on the Ground layer, and a downward-facing ceiling
 * without a collider. It then places each WallRun from floor.Walls under the room its RoomIndex
 * names, so floor.Walls must already be filled, as ShellBuilder.Build does. Renderers are recorded
 * on the views for later theming.
 */
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public class ShellSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject planePrefab;
        /// <summary>
        /// Side length of planePrefab at scale 1. Every scale divides by it, so it has to match the
        /// prefab's mesh.
        /// </summary>
        [SerializeField] private float planeBaseSize = 10f;
        [SerializeField] private float wallHeight = 3f;
        /// <summary>
        /// Depth of the box colliders added behind floor and wall planes.
        /// </summary>
        [SerializeField] private float colliderThickness = 0.2f;

        public ShellResult Spawn(FloorData floor)
        {
            if (planePrefab == null)
            {
                Debug.LogError("ShellSpawner: не назначен planePrefab");
                // Returns null here, so callers need to check the result before using it.
                return null;
            }

            var result = new ShellResult
            {
                Root = new GameObject($"Floor_{floor.Index}_Shell").transform
            };

            for (int i = 0; i < floor.Rooms.Count; i++)
            {
                var room = floor.Rooms[i];
                var go = new GameObject($"Room_{i}_{room.rt}");
                go.transform.SetParent(result.Root, false);

                var view = go.AddComponent<RoomView>();
                view.Data = room;
                view.Index = i;
                view.Height = wallHeight;
                result.Views.Add(view);

                // Example: a 6 m by 4 m room with planeBaseSize 10 gets scale (0.6, 1, 0.4).
                var scale = new Vector3(view.SizeMeters.x / planeBaseSize, 1f,
                    view.SizeMeters.z / planeBaseSize);
                var center = view.CenterMeters;

                var floorGo = Make(go.transform, "Floor",
                    new Vector3(center.x, 0, center.z),
                    Quaternion.identity, scale, true);
                floorGo.layer = LayerMask.NameToLayer("Ground");
                view.FloorRenderers.AddRange(floorGo.GetComponentsInChildren<Renderer>());

                // Плоскость Unity смотрит вверх, перевернув получается потолок
                var ceiling = Make(go.transform, "Ceiling",
                    new Vector3(center.x, wallHeight, center.z),
                    Quaternion.Euler(180f, 0, 0), scale, false);
                view.CeilingRenderers.AddRange(ceiling.GetComponentsInChildren<Renderer>());
            }

            foreach (var run in floor.Walls)
            {
                if (run.RoomIndex < 0 || run.RoomIndex >= result.Views.Count)
                {
                    Debug.LogWarning($"Стена ссылается на несуществующую комнату {run.RoomIndex}");
                    continue;
                }

                SpawnWall(result.Views[run.RoomIndex], run);
            }

            return result;
        }

        private void SpawnWall(RoomView view, WallRun run)
        {
            float length = run.Length * LevelGrid.Module;
            float halfH = wallHeight / 2f;
            float sx = run.Start.x * LevelGrid.Module;
            float sz = run.Start.y * LevelGrid.Module;

            Vector3 position;
            Quaternion rotation;
            Vector3 scale;

            // Each rotation turns the plane's up normal toward its Facing, into the room: ZP (+90
            // about X) to +Z, ZN to −Z, XP (−90 about Z) to +X, XN to −X. The plane's local z
            // becomes vertical on Z walls and its local x on X walls, which is why those scales
            // are swapped.
            switch (run.Facing)
            {
                case WallFacing.ZP:
                    position = new Vector3(sx + length / 2, halfH, sz);
                    rotation = Quaternion.Euler(90, 0, 0);
                    scale = new Vector3(length / planeBaseSize, 1f, wallHeight / planeBaseSize);
                    break;
                case WallFacing.ZN:
                    position = new Vector3(sx + length / 2, halfH, sz);
                    rotation = Quaternion.Euler(-90, 0, 0);
                    scale = new Vector3(length / planeBaseSize, 1f, wallHeight / planeBaseSize);
                    break;
                case WallFacing.XP:
                    position = new Vector3(sx, halfH, sz + length / 2);
                    rotation = Quaternion.Euler(0, 0, -90);
                    scale = new Vector3(wallHeight / planeBaseSize, 1f, length / planeBaseSize);
                    break;
                default:
                    position = new Vector3(sx, halfH, sz + length / 2);
                    rotation = Quaternion.Euler(0, 0, 90);
                    scale = new Vector3(wallHeight / planeBaseSize, 1f, length / planeBaseSize);
                    break;
            }

            var wall = Make(view.transform, "Wall", position, rotation, scale, true);
            view.WallRenderers.AddRange(wall.GetComponentsInChildren<Renderer>());
        }

        private GameObject Make(Transform parent, string name, Vector3 pos,
            Quaternion rot, Vector3 scale, bool withCollider)
        {
            // Position and rotation are in world space, and the object is parented without
            // changing them.
            var go = Instantiate(planePrefab, pos, rot, parent);
            go.name = name;
            go.transform.localScale = scale;

            // Removes any colliders the prefab carries, so only the box below, when requested, is
            // meant to collide.
            foreach (var collider in go.GetComponents<Collider>())
            {
                Destroy(collider);
            }

            if (withCollider)
            {
                var box = go.AddComponent<BoxCollider>();
                // Sized in the plane's local space, so localScale stretches it to the plane's
                // extent. The thickness stays unscaled because scale y is 1. Moving the center
                // down by half the thickness puts the top face on the plane and the rest behind
                // it.
                box.size = new Vector3(planeBaseSize, colliderThickness, planeBaseSize);
                box.center = new Vector3(0, -colliderThickness / 2f, 0);
            }

            return go;
        }
    }
}
