/*
 * Describes the look of a room type: materials for the floor, walls and ceiling, plus settings for
 * the point lights ThemedRoomGenerator spawns.
 */
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    [CreateAssetMenu(menuName = "Level/Room Theme", fileName = "RoomTheme")]
    public class RoomTheme : ScriptableObject
    {
        [Header("Материалы")]
        public Material floorMaterial;
        public Material wallMaterial;
        public Material ceilingMaterial;
        /// <summary>
        /// Copied onto every spawned light, even though it sits under the materials header.
        /// </summary>
        public LightShadows lightShadows;

        [Header("Освещение")]
        public bool createLights = true;
        public Color lightColor = Color.white;
        public float lightIntensity = 1.5f;
        public float lightRange = 8f;

        /// <summary>
        /// Example: a 13 m side with spacing 6 gets ceil(13 / 6) = 3 lamps along it.
        /// </summary>
        [Tooltip("Расстояние между лампами в метрах: большая комната получает сетку ламп")]
        public float lightSpacing = 6f;

        [Tooltip("На сколько метров ниже потолка висит лампа")]
        public float lightDrop = 0.3f;
    }
}
