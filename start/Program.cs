/*
 * Drives the game from standard input. Main sends the engine log to the console, starts Host on
 * the data folder under the working directory, then passes each line that is neither blank nor a #
 * comment to run, until input ends or Host stops running. run splits the line into a command word
 * and its arguments and dispatches to the matching Host call.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

// The console program: starts the game with ./data as its data folder, then reads typed commands, one a
// line, and prints the game's log and each command's result.
public static class Program
{
    const string HELP = "commands: wait SECONDS | tap NAME | swipe NAME DX | drag DX DY [SECONDS] | escape | menu"
        + " | pause | resume | quit | net on|off | cheat LABEL | touch ITEM | magnet ITEM | bin ITEM | fall ITEM"
        + " | stuck ITEM SECONDS | screen | help";

    public static void Main(string[] args)
    {
        // Assigned before start, so any message logged while starting is printed too.
        EngineHost.log = Console.WriteLine;
        Host.start(Path.Combine(Directory.GetCurrentDirectory(), "data"));
        string line;
        while (Host.running && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            // A bad command, such as "wait" with no number (an empty parts array) or "wait x" (a
            // parse failure), prints its error and the loop goes on.
            try
            {
                run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        // At the end of input the phone closes the game.
        if (Host.running)
        {
            Host.quit();
        }
    }

    static void run(string line)
    {
        // At most two pieces: "swipe Play 40" gives "swipe" and rest "Play 40". tap, touch and
        // similar commands take the whole rest, so their names may contain spaces.
        string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Only commands that report whether their target was found change done; the others leave
        // it true.
        bool done = true;
        switch (words[0].ToLowerInvariant())
        {
            case "wait":
                Host.wait(number(parts[0]));
                break;
            case "tap":
                done = Host.tap(rest);
                break;
            case "swipe":
                done = Host.swipe(parts[0], number(parts[1]));
                break;
            case "drag":
                // The duration is 0.5 seconds when the third number is omitted.
                Host.drag(number(parts[0]), number(parts[1]), parts.Length > 2 ? number(parts[2]) : 0.5f);
                break;
            case "escape":
                Host.key(KeyCode.Escape);
                break;
            case "menu":
                Host.key(KeyCode.Menu);
                break;
            case "pause":
                Host.pause();
                break;
            case "resume":
                Host.resume();
                break;
            case "quit":
                Host.quit();
                break;
            case "net":
                // Any argument other than exactly "on" turns the net off.
                Host.net(rest == "on");
                break;
            case "cheat":
                Host.cheat(rest);
                break;
            case "touch":
                done = Host.touch(rest);
                break;
            case "magnet":
                done = Host.magnet(rest);
                break;
            case "bin":
                done = Host.bin(rest);
                break;
            case "fall":
                done = Host.fall(rest);
                break;
            case "stuck":
                done = Host.stuck(parts[0], number(parts[1]));
                break;
            case "screen":
                Console.Write(Host.screen());
                break;
            // Unknown words, including "help", print the command list.
            default:
                Console.WriteLine(HELP);
                break;
        }
        if (!done)
        {
            Console.WriteLine("no such control or object: " + rest);
        }
    }

    static float number(string text)
    {
        // With the invariant culture, "0.5" reads as one half on any machine locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
