using System;
using System.IO;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example's level, fresh in its own data folder and an empty world, played through the
/// example's commands; Run gives back what the stand-in printed meanwhile.
/// </summary>
sealed class Game : IDisposable
{
    public readonly string dir;
    public readonly Level level;
    readonly Play play;
    readonly StringWriter screen = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Game(string dir = null, bool demo = false, bool skipOpening = true)
    {
        // A new temporary folder for each game unless a folder is passed in, so a second Game can
        // reuse the first one's folder and savedata.json.
        this.dir = dir ?? Directory.CreateTempSubdirectory().FullName;
        Console.SetOut(screen);
        EngineHost.Reset();
        GameDataManager.instance = null;
        Application.persistentDataPath = this.dir;
        UnityEngine.Random.InitState(1);
        level = Level.Build(demo);
        play = new Play(level);
        play.Frames(Play.FrameTime);
        // Clicks at most five times and stops as soon as the subtitle is hidden, so a test starts
        // once the opening is done; with skipOpening false, the opening is left on screen.
        for (int i = 0; i < 5 && skipOpening && level.ui.subtitleText.gameObject.activeSelf; i++) Run("click");
    }

    public PlayerController player => level.player;
    public OniAIController oni => level.oni;
    public NavMeshAgent agent => oni.GetComponent<NavMeshAgent>();
    public Vector3 pos => player.transform.position;
    public int oniState => oni.GetComponent<Animator>().GetInteger("StateID");
    public string save => File.ReadAllText(Path.Combine(dir, "savedata.json"));
    public string shown => screen.ToString();

    public string Run(params string[] commands)
    {
        int from = screen.GetStringBuilder().Length;
        foreach (string command in commands) play.Run(command);
        return screen.ToString().Substring(from);
    }

    public void Place(float x, float z, float yaw)
    {
        player.transform.position = new Vector3(x, 0, z);
        player.transform.rotation = Quaternion.Euler(0, yaw, 0);
    }

    /// <summary>Puts the pursuer there, facing yaw and standing until its next state moves it.</summary>
    public void PlaceOni(float x, float y, float z, float yaw)
    {
        agent.Warp(new Vector3(x, y, z));
        oni.transform.rotation = Quaternion.Euler(0, yaw, 0);
        agent.isStopped = true;
    }

    public void Dispose() => Console.SetOut(console);
}
