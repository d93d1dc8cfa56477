// Plays the scene's part: lays out the player, four waypoints and one enemy as the editor would,
// then runs the commands read from standard input on the engine stand-in.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Stage
{
    /// <summary>
    /// Names that Build accepts and Main checks against. Each is looked up with no namespace in the
    /// assembly that holds AutoWayPoint.
    /// </summary>
    public static readonly string[] Classes = { "EnemyAI", "EnemyAi", "EnemyController", "EnemyAI2", "EnemyController2", "ZombieAI" };

    // Starts a fresh scene holding the named script's enemy and returns the script.
    public static MonoBehaviour Build(string className)
    {
        // Clears every object, pending script, coroutine and queued Destroy, and restarts frame
        // count, time and random seed, so each build starts at frame 0.
        Engine.NewScene();
        // These counters are statics that outlive a scene, so each build resets them. Only
        // ZombieAI starts with one zombie.
        gamemanager.zombies = className == "ZombieAI" ? 1 : 0;
        gamemanager.SCORE = 0;
        GameObject player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<CharacterController>();
        // Thirty units from the origin on z, outside the square that the waypoints mark.
        player.transform.position = new Vector3(0, 0, 30);

        Vector3[] corners = { new Vector3(10, 0, 10), new Vector3(10, 0, -10), new Vector3(-10, 0, -10), new Vector3(-10, 0, 10) };
        AutoWayPoint[] waypoints = corners.Select((corner, i) =>
        {
            GameObject waypoint = new GameObject("Waypoint" + i);
            waypoint.transform.position = corner;
            return waypoint.AddComponent<AutoWayPoint>();
        }).ToArray();
        // Links each corner to the next and the previous one around the square. For example,
        // waypoint 0 links to 1 and 3, and waypoint 3 links to 0 and 2, so the patrol graph is a
        // ring.
        for (int i = 0; i < 4; i++)
        {
            waypoints[i].connected.Add(waypoints[(i + 1) % 4]);
            waypoints[i].connected.Add(waypoints[(i + 3) % 4]);
        }

        GameObject enemy = new GameObject(className);
        // These are added before the script, so a RequireComponent on it finds them and adds no
        // second copy.
        enemy.AddComponent<CharacterController>();
        enemy.AddComponent<AudioSource>();
        Animation animation = enemy.AddComponent<Animation>();
        Type type = typeof(AutoWayPoint).Assembly.GetType(className);
        MonoBehaviour script = (MonoBehaviour)enemy.AddComponent(type);

        animation.AddClip(new AnimationClip("run", 1), "run");
        // Each public field whose name starts with animationName and is null or empty is filled
        // from its suffix in lower case (animationNameIdle becomes idle). Every such clip is then
        // added so the script can play it.
        foreach (FieldInfo field in type.GetFields().Where(f => f.Name.StartsWith("animationName")))
        {
            string clip = (string)field.GetValue(script);
            if (string.IsNullOrEmpty(clip))
                field.SetValue(script, clip = field.Name.Substring("animationName".Length).ToLowerInvariant());
            animation.AddClip(new AnimationClip(clip, 1), clip);
        }

        // The enemy sits at the origin, so these world positions are also the hands' offsets from
        // it.
        Transform[] hands = { Child(enemy, "shoothand", new Vector3(0.4f, 1, 0.6f)), Child(enemy, "shoothand2", new Vector3(-0.4f, 1, 0.6f)) };
        FieldInfo shoothand = type.GetField("shoothand");
        // A Transform[] field gets both hands and a single Transform field gets the first; a class
        // without the field is skipped.
        shoothand?.SetValue(script, shoothand.FieldType.IsArray ? (object)hands : hands[0]);
        GameObject gunLight = Child(enemy, "gunLIGHT", new Vector3(0, 1, 0.7f)).gameObject;
        gunLight.SetActiveRecursively(false);
        // Set leaves out any field the script doesn't declare as public, so each class receives
        // only the parts it has.
        Set(script, "gunLIGHT", gunLight);
        Set(script, "fireBall", new GameObject("fireBall"));
        Set(script, "deadobject", new GameObject("deadobject"));
        Set(script, "deathSounds", new[] { new AudioClip("death1", 1), new AudioClip("death2", 1) });
        Set(script, "gunSOUND", new AudioClip("gunshot", 0.5f));
        Set(script, "idleSound", new AudioClip("idle", 2));
        Set(script, "zombieattackSounds", new[] { new AudioClip("zombieattack", 1) });
        Set(script, "delayShootTime", 0.5f);
        return script;
    }

    static Transform Child(GameObject parent, string name, Vector3 position)
    {
        Transform child = new GameObject(name).transform;
        child.position = position;
        child.parent = parent.transform;
        return child;
    }

    static void Set(MonoBehaviour script, string field, object value) => script.GetType().GetField(field)?.SetValue(script, value);
}

public static class Program
{
    const string Commands = "Commands: player X Y Z | wall X Y Z R | run S | hit N | select";

    public static int Main(string[] args)
    {
        if (args.Length != 1 || !Stage.Classes.Contains(args[0]))
        {
            Console.WriteLine("Usage: dotnet run --project example -- CLASS < commands.txt, where CLASS is one of: " + string.Join(", ", Stage.Classes));
            return 1;
        }
        MonoBehaviour enemy = Stage.Build(args[0]);
        GameObject player = GameObject.FindWithTag("Player");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Invariant culture makes 1.5 parse the same on every locale. A malformed number
            // throws FormatException, which prints the command list.
            float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            try
            {
                // A blank line gives no words and does nothing. A known command with the wrong
                // word count falls through to default.
                switch (words.FirstOrDefault())
                {
                    case null:
                        break;
                    case "player" when words.Length == 4:
                        player.transform.position = new Vector3(Number(1), Number(2), Number(3));
                        break;
                    case "wall" when words.Length == 5:
                        GameObject wall = new GameObject("Wall");
                        wall.transform.position = new Vector3(Number(1), Number(2), Number(3));
                        wall.AddComponent<SphereCollider>().radius = Number(4);
                        break;
                    case "run" when words.Length == 2:
                        // Runs round(S / 0.02) frames, so run 1 gives 50 frames and run 0.5 gives
                        // 25.
                        for (int frame = (int)Math.Round(Number(1) / Engine.FrameTime); frame > 0; frame--)
                        {
                            Engine.Frame();
                            // frameCount starts at 0 for the scene, so a report comes at every
                            // whole second of scene time.
                            if (Engine.frameCount % 50 == 0)
                                Report(enemy);
                        }
                        break;
                    case "hit" when words.Length == 2:
                        // The amount goes through int.Parse, so a decimal gives the command list.
                        // The array of amount and true arrives as ApplyDamage's single argument.
                        enemy.SendMessage("ApplyDamage", new object[] { int.Parse(words[1]), true });
                        break;
                    case "select" when words.Length == 1:
                        // A destroyed enemy converts to false, so nothing is drawn once it is
                        // gone.
                        if (enemy)
                            enemy.GetType().GetMethod("OnDrawGizmosSelected").Invoke(enemy, null);
                        break;
                    default:
                        Console.WriteLine(Commands);
                        break;
                }
            }
            catch (FormatException)
            {
                Console.WriteLine(Commands);
            }
        }
        return 0;
    }

    static void Report(MonoBehaviour enemy)
    {
        string state = enemy
            ? "position " + enemy.transform.position + " health " + enemy.GetType().GetField("baddyhealth").GetValue(enemy) + " clip " + enemy.animation.playing
            : "enemy removed";
        if (enemy is ZombieAI)
            state += " zombies " + gamemanager.zombies + " SCORE " + gamemanager.SCORE;
        // Time is printed to whole seconds in invariant format, for example t=3.
        Console.WriteLine("t=" + Time.time.ToString("F0", CultureInfo.InvariantCulture) + " " + state);
    }
}
