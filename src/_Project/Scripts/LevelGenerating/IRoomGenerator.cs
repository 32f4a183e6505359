/*
 * Declares a generator that reports which rooms it supports and fills a room view from floor data
 * and a theme.
 */
namespace _Project.Scripts.LevelGenerating
{
    public interface IRoomGenerator
    {
        bool Supports(Room room);

        void Generate(RoomView view, FloorData floor, RoomTheme theme);
    }
}
