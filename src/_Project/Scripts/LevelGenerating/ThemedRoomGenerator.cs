/*
 * Dresses a spawned room with its theme. It assigns materials to the floor, wall and ceiling
 * renderers on the view and, when enabled, fills the room with a grid of point lights. Supports
 * accepts every room, so it acts as a catch-all generator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public class ThemedRoomGenerator : IRoomGenerator
    {
        public bool Supports(Room room) => true;

        public void Generate(RoomView view, FloorData floor, RoomTheme theme)
        {
            if (theme == null)
            {
                Debug.LogWarning($"{view.name}: для комнаты не назначена тема");
                return;
            }

            ApplyMaterial(view.FloorRenderers, theme.floorMaterial);
            ApplyMaterial(view.WallRenderers, theme.wallMaterial);
            ApplyMaterial(view.CeilingRenderers, theme.ceilingMaterial);

            if (theme.createLights)
            {
                CreateLights(view, theme);
            }
        }

        private static void ApplyMaterial(List<Renderer> renderers, Material mat)
        {
            // A null material leaves the prefab's existing material in place.
            if (mat == null) return;
            foreach (var r in renderers)
            {
                r.sharedMaterial = mat;
            }
        }

        private static void CreateLights(RoomView view, RoomTheme theme)
        {
            var size = view.SizeMeters;
            var origin = view.OriginMeters;

            // Every axis gets at least one lamp, even in tiny rooms. Example: a 13 m by 4 m room
            // with spacing 6 gives nx = 3 and nz = 1.
            int nx = Mathf.Max(1, Mathf.CeilToInt(size.x / theme.lightSpacing));
            int nz = Mathf.Max(1, Mathf.CeilToInt(size.z / theme.lightSpacing));
            float height = view.Height - theme.lightDrop;

            var container = new GameObject("Lights").transform;
            container.SetParent(view.transform, false);

            for (int i = 0; i < nx; i++)
            {
                for (int j = 0; j < nz; j++)
                {
                    var go = new GameObject($"Light_{i}_{j}");
                    go.transform.SetParent(container, false);
                    // Each lamp sits at the centre of its grid cell. For nx = 3 over 13 m, the x
                    // offsets from the origin are about 2.17, 6.5 and 10.83 m.
                    go.transform.position = origin + new Vector3(
                        (i + 0.5f) / nx * size.x,
                        height,
                        (j + 0.5f) / nz * size.z);

                    var light = go.AddComponent<Light>();
                    light.type = LightType.Point;
                    light.color = theme.lightColor;
                    light.intensity = theme.lightIntensity;
                    light.range = theme.lightRange;
                    light.shadows = theme.lightShadows;
                }
            }
        }
    }
}
