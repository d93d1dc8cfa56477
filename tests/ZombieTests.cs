/*
 * Drives ZombieAI through the same Scene harness with single-case facts. The cases are its start
 * clip, idling and leaving, charging and punching, one-shot audio, and death scoring. Two static
 * helpers are also tested on their own: CopyTransformsRecurse on hand-built transform trees, and
 * AutoWayPoint.FindClosest on a stage built for EnemyAI. After death the static gamemanager
 * counters are read directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ZombieTests
{
    [Fact]
    public void Start_plays_the_start_clip_at_half_speed_then_idles()
    {
        Scene scene = new Scene("ZombieAI");
        // At 0.5 s the start clip plays at half speed with no idle sound yet; by 1.1 s idle plays
        // with exactly one idle sound.
        scene.Run(0.5f);
        Assert.Equal("start", scene.enemy.animation.playing);
        Assert.Equal(0.5f, scene.enemy.animation["start"].speed);
        Assert.Empty(scene.Lines("Play sound idle"));
        scene.Run(0.6f);
        Assert.Equal("idle", scene.enemy.animation.playing);
        Assert.Single(scene.Lines("Play sound idle"));
    }

    [Fact]
    public void Idle_stays_put_while_the_player_is_far_and_leaves_beyond_50()
    {
        Scene scene = new Scene("ZombieAI");
        scene.Run(4);
        Assert.Equal("idle", scene.enemy.animation.playing);
        Assert.Equal(Vector3.zero.ToString(), scene.Enemy.position.ToString());
        // At z 51, past 50, the zombie must be destroyed within 0.25 s.
        scene.player.transform.position = new Vector3(0, 0, 51);
        scene.Run(0.25f);
        Assert.True(scene.enemy == null);
        Assert.Single(scene.Lines("Destroy ZombieAI"));
    }

    [Fact]
    public void Attack_charges_and_punches_up_the_players_hierarchy_then_idles_again()
    {
        Scene scene = new Scene("ZombieAI", playerZ: 10);
        // The player is parented under a rig carrying the Receiver, so damage only registers if
        // the punch reaches up the hierarchy.
        GameObject rig = new GameObject("Rig");
        Receiver body = rig.AddComponent<Receiver>();
        scene.player.transform.parent = rig.transform;
        scene.Run(3);
        Assert.True(scene.Enemy.position.z > 1);
        bool idleAgain = false;
        // The flag is set once damage has landed and idle plays again.
        scene.Run(7, () => idleAgain |= body.damage.Count > 0 && scene.enemy.animation.playing == "idle");
        Assert.True(idleAgain);
        // Every punch passes 10 and true, and punches land at least 0.3 s apart.
        Assert.All(body.damage, d => Assert.Equal(new object[] { 10, true }, d.arr));
        for (int i = 1; i < body.damage.Count; i++)
            Assert.True(body.damage[i].time - body.damage[i - 1].time >= 0.3f);
    }

    [Fact]
    public void PlayAudioClip_plays_on_a_one_shot_object_removed_when_the_clip_ends()
    {
        Scene scene = new Scene("ZombieAI");
        ZombieAI zombie = (ZombieAI)scene.enemy;
        scene.Capture(() => zombie.PlayAudioClip(zombie.zombieattackSounds[0], Vector3.zero, 0.8f));
        Assert.Equal("Play sound zombieattack at (0.0, 0.0, 0.0)", Assert.Single(scene.lines).line);
        // The one-shot audio object must disappear between 0.9 s and 1.1 s after the call.
        scene.Run(0.9f);
        Assert.Empty(scene.Lines("Destroy One shot audio"));
        scene.Run(0.2f);
        Assert.Single(scene.Lines("Destroy One shot audio"));
    }

    [Fact]
    public void Death_counts_once_leaves_one_corpse_and_goes_2_s_later()
    {
        Scene scene = new Scene("ZombieAI");
        scene.Run(2);
        // A hit of 50 leaving 25 implies starting health 75; the next 75 kills.
        scene.Hit(50, false);
        Assert.Equal(25, scene["baddyhealth"]);
        scene.Hit(75, true);
        Assert.Equal(1, scene.receiver.hitEffects);
        Assert.Equal((string)scene["animationNameDEAD"], scene.enemy.animation.playing);
        float killed = Time.time;
        // A hit after death must not add a second corpse, sound or score: zombies ends at 0 and
        // SCORE at 1.
        scene.Hit(75, false);
        scene.Run(1.9f);
        Assert.Equal((string)scene["animationNameDEAD"], scene.enemy.animation.playing);
        scene.Run(1.1f);
        Assert.Equal(0, gamemanager.zombies);
        Assert.Equal(1, gamemanager.SCORE);
        Assert.Single(scene.Lines("Instantiate deadobject(Clone)"));
        Assert.Single(scene.Lines("Play sound death"));
        Assert.Equal(killed + 2, Assert.Single(scene.Lines("Destroy ZombieAI")).time, 0.03f);
    }

    [Fact]
    public void A_zombie_killed_while_it_turns_to_charge_stops()
    {
        // With the player behind at z -10, the zombie must turn to charge; run plays at 2.1 s when
        // the lethal hit lands.
        Scene scene = new Scene("ZombieAI", playerZ: -10);
        scene.Run(2.1f);
        Assert.Equal("run", scene.enemy.animation.playing);
        scene.Hit(75, false);
        string pose = scene.Enemy.position + " " + scene.Enemy.eulerAngles;
        scene.Run(1);
        // Pose, as position and angles, must be frozen for the next second.
        Assert.Equal(pose, scene.Enemy.position + " " + scene.Enemy.eulerAngles);
    }

    [Fact]
    public void CopyTransformsRecurse_copies_the_pose_down_by_name()
    {
        Engine.NewScene();
        Transform Node(string name, Transform parent, float x, float yaw)
        {
            Transform t = new GameObject(name).transform;
            t.parent = parent;
            t.position = new Vector3(x, 1, 2);
            t.eulerAngles = new Vector3(0, yaw, 0);
            return t;
        }
        // The two trees share node names, and dst also has a tail with no match in src.
        Transform src = Node("root", null, 1, 10), dst = Node("root", null, 5, 50);
        Transform srcArm = Node("arm", src, 2, 20), srcHand = Node("hand", srcArm, 3, 30);
        Transform dstArm = Node("arm", dst, 7, 70), dstHand = Node("hand", dstArm, 8, 80), dstTail = Node("tail", dst, 9, 90);
        Vector3 tailPose = dst.InverseTransformPoint(dstTail.position);
        ZombieAI.CopyTransformsRecurse(src, dst);
        // Matched nodes take the source's world position and yaw.
        foreach ((Transform from, Transform to) in new[] { (src, dst), (srcArm, dstArm), (srcHand, dstHand) })
        {
            Assert.Equal(from.position.ToString(), to.position.ToString());
            Assert.Equal(from.eulerAngles.y, to.eulerAngles.y, 0.01f);
        }
        // The unmatched tail moves with dst: its local position holds, and its yaw relative to dst
        // stays 90 - 50 = 40.
        Assert.Equal(tailPose.ToString(), dst.InverseTransformPoint(dstTail.position).ToString());
        Assert.Equal(40, dstTail.eulerAngles.y - dst.eulerAngles.y, 0.01f);
    }

    [Fact]
    public void FindClosest_gives_the_nearest_waypoint()
    {
        Stage.Build("EnemyAI");
        // Among the stage's waypoints, (-10, 0, 10) must be the nearest to (-9, 0, 8).
        AutoWayPoint closest = AutoWayPoint.FindClosest(new Vector3(-9, 0, 8));
        Assert.Equal(new Vector3(-10, 0, 10).ToString(), closest.transform.position.ToString());
    }
}
