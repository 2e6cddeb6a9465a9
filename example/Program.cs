using System;
using System.Linq;

/// <summary>
/// Starts the level (--demo: the trial build, whose pursuer is in demo mode) and plays it from
/// commands on standard input, one a line, until the input ends.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var play = new Play(Level.Build(args.Contains("--demo")));
        Console.WriteLine(Play.Help);
        play.Frames(Play.FrameTime);
        Console.WriteLine(play.Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Console.WriteLine(play.Run(line));
        }
    }
}
