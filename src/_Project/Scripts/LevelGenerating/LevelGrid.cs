/*
 * Converts meters to grid cells of 0.5 world units, and cells to world positions. FromMeters(3)
 * gives 6 cells, and cell (6, 4) maps to world (3, y, 2), with grid y becoming world z.
 */
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public static class LevelGrid
    {
        public const float Module = 0.5f;
        public const int PerMeter = 2;

        public static int FromMeters(int meters)
        {
            return meters * PerMeter;
        }

        public static Vector3 ToWorld(Vector2Int cell, float y = 0f)
        {
            return new Vector3(cell.x * Module, y, cell.y * Module);
        }

        public static Vector3 ToWorld(Vector2 cell, float y = 0f)
        {
            return new Vector3(cell.x * Module, y, cell.y * Module);
        }
    }
}
