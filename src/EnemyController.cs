/*
 * Drives an enemy that walks a waypoint graph until it sees the player, then closes in, turns to
 * face them and fires bursts, and dies once its health runs out. Start launches the endless Patrol
 * coroutine. When CanSeeTarget succeeds, Patrol waits on AttackPlayer, which in turn waits on
 * Shoot or SearchPlayer, then Patrol carries on. Every phase steers through MoveTowards and
 * RotateTowards, which turn only about the vertical axis. Shoot reaches Fire through
 * BroadcastMessage, and the shared nextFire time spaces real shots at least two seconds apart.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class EnemyController : MonoBehaviour
{
    public AudioClip[] deathSounds;
    /// <summary>
    /// Hit points; ApplyDamage subtracts incoming damage and starts killme once the value is zero
    /// or below.
    /// </summary>
    public int baddyhealth = 9;
    private bool dead;
    public GameObject deadobject;
    private object attack2Length;
    public Transform player;
    public Transform shoothand;
    public int speed = 3;
    public GameObject fireBall;
    public float rotationSpeed = 5f;
    /// <summary>
    /// Sight range for CanSeeTarget; AttackPlayer also gives up once the target is more than three
    /// times this far, e.g. 45 units at the default 15.
    /// </summary>
    public float chaseRange = 15f;
    public float shootAngle = 4f;
    public float shootRange = 5f;
    public float delayShootTime;
    public float NextWaypointDistance = 2f;
    private Transform target;
    public object tempAttackTime;
    /// <summary>
    /// Time.time that must be passed before Fire will shoot again.
    /// </summary>
    private float nextFire;
    public GameObject gunLIGHT;
    public AnimationClip animRELOAD;
    public AnimationClip animWALK;
    public AnimationClip animIDLE;
    public AnimationClip animRUN;
    public string animationNameRELOAD;
    public string animationNameWALK;
    public string animationNameIDLE;
    public string animationNameRUN;
    public string animationNameHIT;
    public GameObject playerObject;
    public bool useHitEffect = true;

    public virtual void Awake()
    {
        tempAttackTime = animation[animationNameRELOAD].clip.length;
        // An object tagged "Player" must exist by Awake or this lookup fails.
        target = GameObject.FindWithTag("Player").transform;
    }

    public virtual void Start()
    {
        StartCoroutine_Auto(Patrol());
        // Higher layers take precedence when blending, so the hit clip overrides walking, and
        // walking overrides idle and reload.
        animation[animationNameHIT].layer = 3;
        animation[animationNameIDLE].layer = 1;
        animation[animationNameWALK].layer = 2;
        animation[animationNameRELOAD].layer = 1;
    }

    public virtual IEnumerator Patrol()
    {
        // Patrol starts from whichever waypoint is nearest the enemy's spawn position.
        AutoWayPoint currentWayPoint = AutoWayPoint.FindClosest(transform.position);
        while (true)
        {
            Vector3 waypointPosition = currentWayPoint.transform.position;
            // The position was read before switching, so this frame still moves toward the old
            // waypoint and the new one takes effect next frame.
            if (Vector3.Distance(waypointPosition, transform.position) < NextWaypointDistance)
            {
                currentWayPoint = PickNextWayPoint(currentWayPoint);
            }
            if (CanSeeTarget())
            {
                // Patrolling pauses until the whole attack sequence returns.
                yield return StartCoroutine("AttackPlayer");
            }
            MoveTowards(waypointPosition);
            yield return null;
        }
    }

    public virtual bool CanSeeTarget()
    {
        if (Vector3.Distance(transform.position, target.position) <= chaseRange)
        {
            RaycastHit raycastHit;
            // If the line to the target hits something, the target counts as seen only when the
            // hit is the target itself; if nothing is hit, the second linecast is also clear and
            // the result is true.
            return !Physics.Linecast(transform.position, target.position, out raycastHit) ? !Physics.Linecast(transform.position, target.position) : raycastHit.transform == target;
        }
        return false;
    }

    public virtual IEnumerator AttackPlayer()
    {
        Vector3 lastVisiblePosition = target.position;
        while (true)
        {
            if (target == null)
            {
                yield break;
            }
            float distance = Vector3.Distance(transform.position, target.position);
            if (distance > chaseRange * 3f)
            {
                yield break;
            }
            lastVisiblePosition = target.position;
            if (distance > shootRange)
            {
                MoveTowards(lastVisiblePosition);
            }
            // Out of shoot range, the enemy both steps toward the player above and then searches
            // below; in range it turns and fires only with clear line of sight.
            if (distance <= shootRange)
            {
                RotateTowards(lastVisiblePosition);
                if (CanSeeTarget())
                {
                    animation["run"].enabled = false;
                    yield return StartCoroutine("Shoot");
                }
            }
            else
            {
                // The search ends early on sight; if the player is still unseen afterwards,
                // control goes back to Patrol.
                yield return StartCoroutine("SearchPlayer", lastVisiblePosition);
                if (!CanSeeTarget())
                {
                    yield break;
                }
            }
            yield return null;
        }
    }

    public virtual IEnumerator Shoot()
    {
        animation.CrossFade(animationNameRELOAD, 0.3f);
        animation[animationNameRELOAD].speed = 3f;
        yield return new WaitForSeconds(0.2f);
        // Each broadcast reaches every Fire method on this object and its children, but the
        // nextFire gate lets few through: with delayShootTime 0.6, calls land near 0.2, 0.8, 1.4,
        // 2.0 and 2.6 s, and only those at 0.2 and 2.6 shoot.
        BroadcastMessage("Fire");
        yield return new WaitForSeconds(delayShootTime);
        BroadcastMessage("Fire");
        yield return new WaitForSeconds(delayShootTime);
        BroadcastMessage("Fire");
        yield return new WaitForSeconds(delayShootTime);
        BroadcastMessage("Fire");
        yield return new WaitForSeconds(delayShootTime);
        BroadcastMessage("Fire");
        yield return new WaitForSeconds(delayShootTime);
    }

    public virtual IEnumerator Fire()
    {
        // Strictly greater, so a call at exactly nextFire is still refused.
        if (Time.time > nextFire)
        {
            animation.Play(animationNameRELOAD);
            animation[animationNameRELOAD].speed = 2f;
            animation.wrapMode = WrapMode.Once;
            nextFire = Time.time + 2f;
            StartCoroutine_Auto(lightFLASH());
            // The projectile spawns at the hand's pose and carries on by itself.
            Instantiate(fireBall, shoothand.transform.position, shoothand.transform.rotation);
            yield return null;
        }
    }

    public virtual IEnumerator lightFLASH()
    {
        gunLIGHT.SetActiveRecursively(true);
        // The gun light stays on for a tenth of a second per shot.
        yield return new WaitForSeconds(0.1f);
        gunLIGHT.SetActiveRecursively(false);
    }

    public static void Play(AudioClip sound, float volume)
    {
        // Static helper that plays a clip at the world origin, not at the enemy.
        AudioSource.PlayClipAtPoint(sound, Vector3.zero, volume);
    }

    public virtual IEnumerator SearchPlayer(Vector3 position)
    {
        // The budget drops by each frame's deltaTime, so the search lasts about three seconds
        // whatever the frame rate.
        float timeOut = 3f;
        while (timeOut > 0)
        {
            MoveTowards(position);
            if (CanSeeTarget())
            {
                yield break;
            }
            timeOut -= Time.deltaTime;
            yield return null;
        }
    }

    public virtual void RotateTowards(Vector3 position)
    {
        Vector3 direction = position - transform.position;
        direction.y = 0;
        // Turning is skipped when the flat distance is under 0.1 units.
        if (direction.magnitude >= 0.1f)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);
            // Pitch and roll are cleared so the enemy stays upright.
            transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
        }
    }

    public virtual void MoveTowards(Vector3 position)
    {
        Vector3 direction = position - transform.position;
        direction.y = 0;
        // Movement stops within half a unit, so the enemy does not jitter on the spot.
        if (direction.magnitude >= 0.5f)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);
            transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
            Vector3 forward = transform.TransformDirection(Vector3.forward);
            // Speed scales with how closely the facing matches the goal direction: 60 degrees off
            // gives 0.5, so speed 3 becomes 1.5 units per second, and facing away gives 0.
            float speedFactor = Vector3.Dot(forward, direction.normalized);
            speedFactor = Mathf.Clamp01(speedFactor);
            direction = (forward * speed) * speedFactor;
            (GetComponent(typeof(CharacterController)) as CharacterController).SimpleMove(direction);
            animation.Play("run");
        }
    }

    public virtual AutoWayPoint PickNextWayPoint(AutoWayPoint currentWaypoint)
    {
        Vector3 forward = transform.TransformDirection(Vector3.forward);
        AutoWayPoint result = currentWaypoint;
        // Unit-vector dot products are never below -1, so the first connected waypoint other than
        // the current one always beats this start value.
        float bestDot = -10f;
        IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(currentWaypoint.connected);
        while (enumerator.MoveNext())
        {
            object current = enumerator.Current;
            AutoWayPoint autoWayPoint = (AutoWayPoint) RuntimeServices.Coerce(current, typeof(AutoWayPoint));
            Vector3 direction = Vector3.Normalize(autoWayPoint.transform.position - transform.position);
            UnityRuntimeServices.Update(enumerator, autoWayPoint);
            float dot = Vector3.Dot(direction, forward);
            // The current waypoint is excluded; if it has no other connections, it is returned
            // unchanged.
            if (dot > bestDot && autoWayPoint != currentWaypoint)
            {
                bestDot = dot;
                result = autoWayPoint;
                UnityRuntimeServices.Update(enumerator, autoWayPoint);
            }
        }
        return result;
    }

    public virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Red shows shoot range, blue chase range, and yellow waypoint arrival distance.
        Gizmos.DrawWireSphere(transform.position, shootRange);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, chaseRange);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, NextWaypointDistance);
    }

    public virtual void ApplyDamage(object[] Arr)
    {
        // Arr[0] holds the damage amount; Arr[1] set to true makes the player object show its hit
        // effect.
        if (RuntimeServices.EqualityOperator(Arr[1], true))
        {
            if (!playerObject)
            {
                playerObject = GameObject.FindWithTag("Player");
            }
            if (useHitEffect)
            {
                playerObject.BroadcastMessage("HitEffect");
            }
        }
        // Damage is ignored once health is already at zero or below.
        if (baddyhealth > 0)
        {
            // The subtraction runs through the runtime operator and is unboxed to int, e.g. 9
            // health minus 4 damage leaves 5.
            baddyhealth = RuntimeServices.UnboxInt32(RuntimeServices.InvokeBinaryOperator("op_Subtraction", baddyhealth, Arr[0]));
            if (!(baddyhealth > 0))
            {
                StartCoroutine_Auto(killme());
            }
            animation.Play(animationNameHIT);
            if (!(baddyhealth > 0) & !dead)
            {
                StartCoroutine_Auto(killme());
            }
        }
    }

    public virtual IEnumerator killme()
    {
        dead = true;
        Instantiate(deadobject, transform.position, transform.rotation);
        // Random.Range with ints excludes the maximum, so any array index can be chosen, but
        // deathSounds must not be empty.
        AudioSource.PlayClipAtPoint(deathSounds[UnityEngine.Random.Range(0, deathSounds.Length)], transform.position);
        Destroy(gameObject);
        yield return new WaitForSeconds(7f);
        Destroy(gameObject);
    }

    public virtual void Main()
    {
    }
}
