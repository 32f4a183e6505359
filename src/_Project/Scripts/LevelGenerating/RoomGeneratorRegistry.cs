/*
 * Applies a theme to every spawned room. Run walks the shell's room views, picks a theme from each
 * room's rt value and passes the view to the first registered generator that supports it. Awake
 * must run before Run, because Awake is what fills the generator list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public class RoomGeneratorRegistry : MonoBehaviour
    {
        [SerializeField] private RoomTheme defaultTheme;
        [SerializeField] private List<ThemeEntry> themes = new();

        /// <summary>
        /// Generators are checked in insertion order, and the first one whose Supports returns true
        /// handles the room.
        /// </summary>
        private readonly List<IRoomGenerator> _generators = new();

        private void Awake()
        {
            _generators.Add(new ThemedRoomGenerator());
        }

        public void Run(ShellResult shell, FloorData floor)
        {
            foreach (var view in shell.Views)
            {
                var theme = ResolveTheme(view.Data.rt);
                var generator = _generators.FirstOrDefault(g => g.Supports(view.Data));

                if (generator == null)
                {
                    Debug.LogWarning($"{view.name}: нет подходящего генератора");
                    continue;
                }

                generator.Generate(view, floor, theme);
            }
        }

        private RoomTheme ResolveTheme(RoomType type)
        {
            var entry = themes.FirstOrDefault(e => e.type == type);
            // Only the first entry matching the type is used. If that entry has no theme, the
            // default is used instead, and a null default reaches the generator as null.
            return entry != null && entry.theme != null ? entry.theme : defaultTheme;
        }
    }
}
