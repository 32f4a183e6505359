using UnityEngine;

namespace _Project.Scripts.LevelGenerating
{
    public enum FloorKind { Generated, Special }

    // Undefined = роль ещё не назначена. Коридор rt = Corridor.
    public enum RoomType
    {
        Start = 0, Corridor = 1, Undefined = 2, Lift = 3,
        Laboratory = 4, Boss = 5, Office = 6, Penthouse = 7,
        Storage = 8, SwitchboardRoom = 9, BoilerRoom = 10
    }
}
