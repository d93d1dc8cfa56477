using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Stands in for the player's own scripts: it records the messages that reach the player.
public class Receiver : MonoBehaviour
{
    public int hitEffects;
    /// <summary>
    /// Each entry keeps the scene time and the argument array that arrived.
    /// </summary>
    public List<(float time, object[] arr)> damage = new List<(float, object[])>();

    public void HitEffect() => hitEffects++;
    public void ApplyDamage(object[] Arr) => damage.Add((Time.time, Arr));
}

// Lays out the example's scene and runs it, keeping what the stand-in prints.
public class Scene
{
    public readonly MonoBehaviour enemy;
    public readonly GameObject player;
    public readonly Receiver receiver;
    public readonly List<(float time, string line)> lines = new List<(float, string)>();

    public Scene(string className, float playerZ = 30)
    {
        enemy = Stage.Build(className);
        player = GameObject.FindWithTag("Player");
        // Added after Build, so messages sent to the player's object reach this recorder. The
        // position is then set again for tests that pass another playerZ.
        receiver = player.AddComponent<Receiver>();
        player.transform.position = new Vector3(0, 0, playerZ);
    }

    public Transform Enemy => enemy.transform;

    public object this[string field] => enemy.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(enemy);

    public object Call(string method, params object[] args) =>
        enemy.GetType().GetMethod(method).Invoke(enemy, args);

    public void Hit(int amount, bool showHitEffect) =>
        Capture(() => enemy.SendMessage("ApplyDamage", new object[] { amount, showHitEffect }));

    public void Run(float seconds, Action afterFrame = null)
    {
        for (int i = (int)Math.Round(seconds / Engine.FrameTime); i > 0; i--)
        {
            Capture(Engine.Frame);
            afterFrame?.Invoke();
        }
    }

    // Runs the frames on another thread and fails if they don't finish in time.
    public void RunBounded(float seconds) =>
        Assert.True(Task.Run(() => Run(seconds)).Wait(TimeSpan.FromSeconds(20)), "the frames did not finish");

    public void Capture(Action action)
    {
        StringWriter writer = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        // Output is split on newlines with Windows line ends trimmed. Each line is stamped with
        // the time after the action, so all lines of one frame share that frame's time.
        foreach (string line in writer.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
            lines.Add((Time.time, line.TrimEnd('\r')));
    }

    public List<(float time, string line)> Lines(string part) => lines.Where(l => l.line.Contains(part)).ToList();

    /// <summary>
    /// Builds a wire sphere gizmo line from Color and Vector3's own formats. For example, red at
    /// the origin with radius 5 gives "Gizmo RGBA(1.000, 0.000, 0.000, 1.000) wire sphere at (0.0,
    /// 0.0, 0.0) radius 5".
    /// </summary>
    public static string Gizmo(Color color, Vector3 center, float radius) => "Gizmo " + color + " wire sphere at " + center + " radius " + radius;
}
