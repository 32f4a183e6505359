/*
 * Pairs a room type with its theme for RoomGeneratorRegistry lookup.
 */
using System;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    [Serializable]
    public class ThemeEntry
    {
        public RoomType type;
        public RoomTheme theme;
    }
}
