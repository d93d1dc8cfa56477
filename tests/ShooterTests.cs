/*
 * Runs each shooter enemy class through a fresh simulated Scene and checks its behaviour after
 * advancing time. The behaviours covered are patrol order, waypoint choice, sight, firing, search,
 * damage, death, sounds and gizmos. Scene.Run advances time and can take a per-frame callback.
 * Fields are read by name through the scene indexer, and results come from the logged (time, line)
 * records or from enemy state. Delayed marks the two classes that space their shots by
 * delayShootTime and are destroyed 2 s after death rather than at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShooterTests
{
    /// <summary>
    /// Every MemberData theory runs once per name here, so a name added to this list is tested by
    /// all of them.
    /// </summary>
    public static TheoryData<string> Shooters => new TheoryData<string> { "EnemyAI", "EnemyAi", "EnemyController", "EnemyAI2", "EnemyController2" };

    /// <summary>
    /// Chooses the expected shot gap in the firing test and the 2 s removal delay in the death
    /// test.
    /// </summary>
    static bool Delayed(string className) => className == "EnemyAI2" || className == "EnemyController2";

    /// <summary>
    /// Sorting by name makes indices 0 to 3 name the same waypoints on every call, which the patrol
    /// order assertions depend on.
    /// </summary>
    static AutoWayPoint[] Waypoints() =>
        UnityEngine.Object.FindObjectsOfType(typeof(AutoWayPoint)).Cast<AutoWayPoint>().OrderBy(w => w.name).ToArray();

    [Theory, MemberData(nameof(Shooters))]
    public void Patrol_goes_round_the_waypoints_from_the_closest(string className)
    {
        // With the player at z 500 the run checks patrolling alone.
        Scene scene = new Scene(className, playerZ: 500);
        AutoWayPoint[] waypoints = Waypoints();
        float reach = (float)scene["NextWaypointDistance"];
        List<int> visited = new List<int>();
        // Each frame records the index of any waypoint within reach, skipping it if it was the
        // last one recorded, so visited holds the arrival order. LastOrDefault(-1) makes the first
        // arrival always count.
        scene.Run(30, () =>
        {
            for (int i = 0; i < 4; i++)
                if (Vector3.Distance(scene.Enemy.position, waypoints[i].transform.position) < reach && visited.LastOrDefault(-1) != i)
                    visited.Add(i);
        });
        Assert.True(visited.Count >= 3, string.Join(",", visited));
        // Expected tour: 0 first, then either neighbour 1 or 3, then 2, for example 0,3,2.
        Assert.Equal(0, visited[0]);
        Assert.Contains(visited[1], new[] { 1, 3 });
        Assert.Equal(2, visited[2]);
    }

    [Theory, MemberData(nameof(Shooters))]
    public void PickNextWayPoint_takes_the_connected_waypoint_most_ahead(string className)
    {
        Scene scene = new Scene(className);
        // Builds a bare waypoint at (x, 0, z) with no connections.
        AutoWayPoint At(float x, float z)
        {
            GameObject go = new GameObject("wp");
            go.transform.position = new Vector3(x, 0, z);
            return go.AddComponent<AutoWayPoint>();
        }
        // Around current at z 5, the candidates lie behind at z -20, to the side at x 20, and in
        // front at (1, 20).
        AutoWayPoint current = At(0, 5), behind = At(0, -20), side = At(20, 0), ahead = At(1, 20);
        // With only itself connected, PickNextWayPoint must return current.
        current.connected.Add(current);
        Assert.Same(current, scene.Call("PickNextWayPoint", current));
        current.connected.AddRange(new[] { behind, side, ahead });
        Assert.Same(ahead, scene.Call("PickNextWayPoint", current));
    }

    [Theory, MemberData(nameof(Shooters))]
    public void Spot_needs_a_clear_line_within_chaseRange(string className)
    {
        Scene scene = new Scene(className, playerZ: 4);
        // One frame runs before the first sight check.
        scene.Run(Engine.FrameTime);
        Assert.True((bool)scene.Call("CanSeeTarget"));
        // A sphere collider on the z axis between the origin and the player at z 4 must block
        // sight.
        GameObject wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0, 0, 2);
        wall.AddComponent<SphereCollider>();
        Assert.False((bool)scene.Call("CanSeeTarget"));
        // Unity's Destroy takes effect at the end of the frame, so one frame is run before
        // checking again.
        UnityEngine.Object.Destroy(wall);
        scene.Run(Engine.FrameTime);
        // The player is now one unit beyond chaseRange with nothing in between.
        scene.player.transform.position = new Vector3(0, 0, (float)scene["chaseRange"] + 1);
        Assert.False((bool)scene.Call("CanSeeTarget"));
    }

    [Theory, MemberData(nameof(Shooters))]
    public void Chase_then_shoot_from_the_hand_no_faster_than_nextFire(string className)
    {
        Scene scene = new Scene(className, playerZ: 9);
        object hand = scene["shoothand"];
        // shoothand may hold one Transform or an array; both forms become an array of allowed
        // muzzle positions.
        Transform[] hands = hand as Transform[] ?? new[] { (Transform)hand };
        GameObject gunLight = (GameObject)scene["gunLIGHT"];
        List<float> shots = new List<float>();
        bool flashed = false;
        // Each frame notes whether the light was ever on. Every fireBall instantiation logged at
        // the current time must sit at one of the hands, and its time is kept.
        scene.Run(8, () =>
        {
            flashed |= gunLight.active;
            foreach (var shot in scene.lines.Where(l => l.time == Time.time && l.line.StartsWith("Instantiate fireBall(Clone) at ")))
            {
                Assert.Contains(shot.line.Substring("Instantiate fireBall(Clone) at ".Length), hands.Select(h => h.position.ToString()));
                shots.Add(Time.time);
            }
        });
        Assert.True(shots.Count >= 2);
        Assert.True(Vector3.Distance(scene.Enemy.position, scene.player.transform.position) <= (float)scene["shootRange"]);
        float gap = Delayed(className) ? (float)scene["delayShootTime"] : 2;
        // Consecutive shots must be strictly more than gap apart: with gap 2, shots at 3.0 and 5.1
        // pass, but 3.0 and 4.9 fail.
        for (int i = 1; i < shots.Count; i++)
            Assert.True(shots[i] > shots[i - 1] + gap, shots[i - 1] + " then " + shots[i]);
        Assert.True(flashed);
        Assert.False(gunLight.active);
        // Only EnemyAi logs a gunshot sound at the origin, one per shot; the others log none.
        Assert.Equal(className == "EnemyAi" ? shots.Count : 0, scene.Lines("Play sound gunshot at (0.0, 0.0, 0.0)").Count);
    }

    /// <summary>
    /// At 2 chaseRanges the lost player must still be searched for; at 3.3, beyond three, he is
    /// dropped.
    /// </summary>
    [Theory]
    [InlineData("EnemyAI", 2f), InlineData("EnemyAi", 2f), InlineData("EnemyController", 2f), InlineData("EnemyAI2", 2f), InlineData("EnemyController2", 2f)]
    [InlineData("EnemyAI", 3.3f), InlineData("EnemyAi", 3.3f), InlineData("EnemyController", 3.3f), InlineData("EnemyAI2", 3.3f), InlineData("EnemyController2", 3.3f)]
    public void Search_follows_a_lost_player_then_patrols_and_drops_him_beyond_three_chaseRanges(string className, float chaseRanges)
    {
        Scene scene = new Scene(className, playerZ: 500);
        // After 1.5 s of patrol, the player appears 8 units ahead on z and gets 1 s to be chased.
        scene.Run(1.5f);
        scene.player.transform.position = scene.Enemy.position + new Vector3(0, 0, 8);
        scene.Run(1);
        // The player jumps along -x by chaseRanges times chaseRange; with chaseRange 10 and 2
        // ranges, that is 20 units.
        Vector3 lost = scene.Enemy.position + new Vector3(-chaseRanges * (float)scene["chaseRange"], 0, 0);
        scene.player.transform.position = lost;
        float before = Vector3.Distance(scene.Enemy.position, lost);
        scene.Run(2.5f);
        float after = Vector3.Distance(scene.Enemy.position, lost);
        if (chaseRanges > 3)
        {
            Assert.True(after > before, before + " -> " + after);
            return;
        }
        // A search must close the gap by more than 2 units in 2.5 s.
        Assert.True(after < before - 2, before + " -> " + after);
        float nearestWaypoint = float.MaxValue;
        // Over the next 10 s the smallest distance to any waypoint is kept; it must fall within
        // NextWaypointDistance, showing patrol resumed.
        scene.Run(10, () => nearestWaypoint = Math.Min(nearestWaypoint, Waypoints().Min(w => Vector3.Distance(w.transform.position, scene.Enemy.position))));
        Assert.True(nearestWaypoint < (float)scene["NextWaypointDistance"]);
    }

    [Theory, MemberData(nameof(Shooters))]
    public void ApplyDamage_lowers_health_and_sends_HitEffect_only_when_asked(string className)
    {
        Scene scene = new Scene(className);
        scene.Run(1.2f);
        // A hit of 3 brings health to 6 and a hit of 2 then brings it to 4. Only the hit flagged
        // true reaches the receiver's hitEffects.
        scene.Hit(3, true);
        Assert.Equal(6, scene["baddyhealth"]);
        Assert.Equal(1, scene.receiver.hitEffects);
        Assert.Contains((string)scene["animationNameHIT"], scene.enemy.animation.playing.Split('+'));
        scene.Hit(2, false);
        Assert.Equal(4, scene["baddyhealth"]);
        Assert.Equal(1, scene.receiver.hitEffects);
    }

    [Theory, MemberData(nameof(Shooters))]
    public void Death_leaves_one_corpse_and_sound_and_removes_the_enemy(string className)
    {
        Scene scene = new Scene(className, playerZ: 500);
        scene.Run(1.2f);
        float killed = Time.time;
        // The first hit of 9 kills. A second hit of 9 must still leave health at 0, one corpse,
        // one death sound and one Destroy.
        scene.Hit(9, true);
        if (Delayed(className))
            Assert.Contains((string)scene["animationNameDEAD"], scene.enemy.animation.playing.Split('+'));
        scene.Hit(9, true);
        Assert.Equal(0, scene["baddyhealth"]);
        scene.RunBounded(3);
        Assert.Single(scene.Lines("Instantiate deadobject(Clone)"));
        Assert.Single(scene.Lines("Play sound death"));
        var removed = Assert.Single(scene.Lines("Destroy " + className));
        // Removal time must match the kill time, plus 2 s for Delayed classes, within 0.03 s.
        Assert.Equal(killed + (Delayed(className) ? 2 : 0), removed.time, 0.03f);
        // Unity's overloaded == makes a destroyed object compare equal to null.
        Assert.True(scene.enemy == null);
    }

    [Theory]
    [InlineData("EnemyAI2", 14f), InlineData("EnemyController2", 14f), InlineData("EnemyAI2", 30f), InlineData("EnemyController2", 30f)]
    public void Death_during_a_chase_or_search_stops_the_enemy_for_its_death_clip(string className, float playerZ)
    {
        Scene scene = new Scene(className, playerZ: 14);
        // A chase step takes two frames; moving the player after 1.52 s (not 1.5) lands before the
        // step's SearchPlayer, so at 30 the enemy searches instead of ending the attack.
        scene.Run(1.52f);
        scene.player.transform.position = new Vector3(0, 0, playerZ);
        scene.Run(0.5f);
        // The enemy dies while out of shootRange, so it was moving, and from then on its position
        // must not change.
        scene.Hit(9, false);
        Vector3 at = scene.Enemy.position;
        Assert.True(Vector3.Distance(at, scene.player.transform.position) > (float)scene["shootRange"]);
        scene.Run(1.5f);
        // Positions are compared as formatted strings, so differences below print precision do not
        // count.
        Assert.Equal(at.ToString(), scene.Enemy.position.ToString());
        Assert.Contains((string)scene["animationNameDEAD"], scene.enemy.animation.playing.Split('+'));
    }

    [Fact]
    public void EnemyAI2_plays_its_start_clip_for_a_second_before_patrolling()
    {
        Scene scene = new Scene("EnemyAI2", playerZ: 500);
        // At 0.9 s it still plays start and stands at the origin; by 1.4 s it runs and has moved.
        scene.Run(0.9f);
        Assert.Equal("start", scene.enemy.animation.playing);
        Assert.Equal(Vector3.zero.ToString(), scene.Enemy.position.ToString());
        scene.Run(0.5f);
        Assert.Equal("run", scene.enemy.animation.playing);
        Assert.NotEqual(Vector3.zero.ToString(), scene.Enemy.position.ToString());
    }

    [Theory, MemberData(nameof(Shooters))]
    public void Play_sounds_a_clip_at_the_origin(string className)
    {
        Scene scene = new Scene(className);
        // Play is invoked by reflection as a static method with no target; Capture collects only
        // the lines logged during the call.
        scene.Capture(() => scene.enemy.GetType().GetMethod("Play").Invoke(null, new object[] { new AudioClip("beep", 1), 0.5f }));
        Assert.Equal("Play sound beep at (0.0, 0.0, 0.0)", Assert.Single(scene.lines).line);
    }

    [Theory, MemberData(nameof(Shooters))]
    [InlineData("ZombieAI")]
    public void Gizmos_draw_the_ranges_at_the_enemy(string className)
    {
        Scene scene = new Scene(className);
        // The 90° yaw makes the zombie's punch gizmo, placed through TransformPoint, differ from a
        // plain offset.
        scene.Enemy.position = new Vector3(3, 0, 4);
        scene.Enemy.eulerAngles = new Vector3(0, 90, 0);
        Vector3 at = scene.Enemy.position;
        scene.Capture(() => scene.Call("OnDrawGizmosSelected"));
        // Order matters. The zombie draws a yellow punch sphere, then a red attack sphere.
        // Shooters draw red shootRange, then blue chaseRange, and EnemyController adds yellow
        // NextWaypointDistance.
        List<string> expected = className == "ZombieAI"
            ? new List<string> { Scene.Gizmo(Color.yellow, scene.Enemy.TransformPoint((Vector3)scene["punchPosition"]), (float)scene["punchRadius"]), Scene.Gizmo(Color.red, at, (float)scene["attackDistance"]) }
            : new List<string> { Scene.Gizmo(Color.red, at, (float)scene["shootRange"]), Scene.Gizmo(Color.blue, at, (float)scene["chaseRange"]) };
        if (className == "EnemyController")
            expected.Add(Scene.Gizmo(Color.yellow, at, (float)scene["NextWaypointDistance"]));
        Assert.Equal(expected, scene.lines.Select(l => l.line));
    }
}
