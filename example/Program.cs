/*
 * Builds and loads the scene, then reads commands from standard input one line at a time until
 * quit or end of input. Each line is trimmed, blank lines are skipped, and the rest are echoed
 * with "> " before Run dispatches them to EngineHost.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Loads the game's scene on the engine stand-in and plays it with commands typed one a line, until the
/// input ends.
/// </summary>
public static class Program
{
    private const string Help =
        "commands: click NAME (a button, by its object's name) | down X Y, drag X Y, up (the left mouse at a world point)\n" +
        "          rclick X Y | wait SECONDS | look (print the screen) | help | quit";

    public static void Main()
    {
        EngineHost.Load(GameScene.Build());
        EngineHost.Step();
        Console.WriteLine(Help);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            Console.WriteLine("> " + line);
            if (!Run(line)) break;
        }
    }

    private static bool Run(string line)
    {
        // The line splits into at most two parts, so "click Start Button" passes "Start Button"
        // whole as the name.
        var parts = line.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        Vector2 point;
        switch (parts[0])
        {
            case "help":
                Console.WriteLine(Help);
                break;
            case "click":
                var error = EngineHost.Click(arg);
                if (error != null) Console.WriteLine("error: " + error);
                break;
            // When the point fails to parse, the guard is false and control falls to the later
            // case that prints the X Y usage.
            case "down" when TryPoint(arg, out point):
                EngineHost.MouseDown(point);
                break;
            case "drag" when TryPoint(arg, out point):
                EngineHost.MouseDrag(point);
                break;
            case "up":
                EngineHost.MouseUp();
                break;
            case "rclick" when TryPoint(arg, out point):
                EngineHost.RightClick(point);
                break;
            // The invariant culture makes "0.5" parse the same on every system locale.
            case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                EngineHost.Wait(seconds);
                break;
            case "look":
                Console.Write(EngineHost.Describe());
                break;
            case "quit":
                return false;
            case "down": case "drag": case "rclick": case "wait":
                Console.WriteLine($"error: '{parts[0]}' needs {(parts[0] == "wait" ? "SECONDS" : "X Y")}");
                break;
            default:
                Console.WriteLine($"error: unknown command '{parts[0]}' (help lists the commands)");
                break;
        }
        return true;
    }

    private static bool TryPoint(string arg, out Vector2 point)
    {
        // RemoveEmptyEntries accepts "1   2"; "1 2 3" or a single number gives a count other than
        // 2 and is rejected.
        var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        point = default;
        if (xy.Length != 2
            || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            return false;
        point = new Vector2(x, y);
        return true;
    }
}
