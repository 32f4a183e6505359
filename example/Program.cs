using System;

/// <summary>
/// The start: loads the game's scene (with the older player rig when given "legacy"), prints the
/// generated floor, then plays the lines read from standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var scene = GameScene.Build(Array.IndexOf(args, "legacy") >= 0);
        scene.Start();
        Console.WriteLine(scene.Describe());

        var play = new Play(scene);
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            string report = play.Run(line);
            if (report != null) Console.WriteLine(report);
        }
    }
}
