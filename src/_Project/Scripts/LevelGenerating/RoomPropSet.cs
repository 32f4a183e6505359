/*
 * Designer-authored prop rules for furnishing a room, stored as a ScriptableObject asset. Each
 * PropEntry describes one prefab and its placement limits, and the set adds a door clearance
 * shared by every entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    /// <summary>
    /// Units differ between fields: wallGap and padding count grid cells, while minRoomArea is in
    /// square metres.
    /// </summary>
    [Serializable]
    public class PropEntry
    {
        public string name;
        public GameObject prefab;
        public PropPlacement placement;

        [Tooltip("Не ставить в комнатах меньше этой площади, м2")]
        public float minRoomArea;

        [Tooltip("Если перед модели смотрит не в +Z, поверни: например 180, если перед в -Z")]
        public float frontYawOffset;

        [Tooltip("Отступ от стены в клетках (1 клетка = 0.5 м)")]
        public int wallGap;

        /// <summary>
        /// Both bounds default to 1, which gives exactly one copy per room until they are changed.
        /// </summary>
        [Tooltip("Сколько штук на комнату (случайно от min до max)")]
        public int minCount = 1;
        public int maxCount = 1;

        [Tooltip("Свободное место вокруг в клетках, чтобы предметы не слипались")]
        public int padding = 1;

        [Tooltip("Для Center и Anywhere: случайный поворот на 90 градусов")]
        public bool randomYaw = true;
    }

    [CreateAssetMenu(menuName = "Level/Room Prop Set", fileName = "RoomPropSet")]
    public class RoomPropSet : ScriptableObject
    {
        [Tooltip("Сколько метров перед дверью держать свободными")]
        public float doorClearance = 1.5f;

        [Tooltip("Порядок важен: предметы ставятся сверху вниз, крупные пиши первыми")]
        public List<PropEntry> props = new();
    }
}
