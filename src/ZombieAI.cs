/*
 * Drives an enemy that loops between an idle phase and an attack phase until it dies, moving
 * through a CharacterController and steering toward the object tagged "Player". Idle holds still
 * until the player is within attackDistance, and it destroys the enemy if the player is more than
 * 50 units away. Attack turns and runs at the player and punches when the punch point is in range,
 * sending ApplyDamage up the player's hierarchy. This object's own ApplyDamage lowers baddyhealth
 * and starts killme at zero, which sets dead so every loop stops. characterController is assigned
 * only in Main, and Idle and Attack both move through it.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class ZombieAI : MonoBehaviour
{
    public GameObject deadobject;

    public AudioClip idleSound;

    public AudioClip[] deathSounds;

    public AudioClip[] zombieattackSounds;

    /// <summary>
    /// Set only by killme; every coroutine loop checks it so that movement and attacks stop once
    /// the enemy dies.
    /// </summary>
    private bool dead;

    public int baddyhealth = 75;

    public int AttackingDamage = 10;

    public float attackTurnTime = 0.7f;

    public float rotateSpeed = 120f;

    public float attackDistance = 17f;

    public float extraRunTime = 2f;

    public float attackRotateSpeed = 20f;

    public float idleTime = 0.6f;

    public Vector3 punchPosition = new Vector3(0.4f, 0, 0.7f);

    public float punchRadius = 1.1f;

    private float attackAngle = 10f;

    [NonSerialized]
    public static float attackSpeed = 4.5f;

    private bool isAttacking;

    /// <summary>
    /// Time.time of the last landed punch; the next punch needs at least 0.3 seconds after it.
    /// </summary>
    private float lastPunchTime;

    private Transform target;

    private CharacterController characterController;

    public string animationNameSHOOT;

    public string animationNamePUNCH;

    public string animationNameRELOAD;

    public string animationNameWALK;

    public string animationNameIDLE;

    public string animationNameRUN;

    public string animationNameHIT;

    public string animationNameDEAD;

    public string animationNameSTART;

    public GameObject playerObject;

    public bool useHitEffect = true;

    /// <summary>
    /// Plays the start animation at half speed and waits one second before the idle/attack loop
    /// begins.
    /// </summary>
    public IEnumerator Start()
    {
        target = GameObject.FindWithTag("Player").transform;
        this.animation.Play(animationNameSTART);
        this.animation[animationNameSTART].speed = 0.5f;
        yield return new WaitForSeconds(1);
        StartCoroutine_Auto(startup());
    }

    public IEnumerator startup()
    {
        if (!target)
            target = GameObject.FindWithTag("Player").transform;
        // Each pass runs Idle and then Attack to completion, so the two phases never overlap.
        while (!dead)
        {
            yield return StartCoroutine_Auto(Idle());
            yield return StartCoroutine_Auto(Attack());
        }
    }

    public IEnumerator Idle()
    {
        this.animation.Play(animationNameIDLE);
        // Switches the clip only when it differs, so later Idle passes do not restart the idle
        // sound.
        if (idleSound && this.audio.clip != idleSound)
        {
            this.audio.Stop();
            this.audio.clip = idleSound;
            this.audio.loop = false;
            this.audio.Play();
        }
        this.animation.Play(animationNameIDLE);
        yield return new WaitForSeconds(idleTime);
        while (!dead)
        {
            characterController.SimpleMove(Vector3.zero);
            yield return new WaitForSeconds(0.2f);
            Vector3 offset = this.transform.position - target.position;
            // With attackDistance 17, a distance of 20 keeps idling, 16 breaks out to attack, and
            // anything past 50 removes the enemy.
            if (!(offset.magnitude <= 50))
                UnityEngine.Object.Destroy(this.gameObject);
            if (!(offset.magnitude >= attackDistance))
                break;
        }
    }

    public IEnumerator Attack()
    {
        isAttacking = true;
        // The integer Range excludes 15, giving 1 to 14, so the attack sound plays on about one
        // attack in fourteen.
        int randomZ = UnityEngine.Random.Range(1, 15);
        if (randomZ == 8)
            PlayAudioClip(zombieattackSounds[UnityEngine.Random.Range(0, zombieattackSounds.Length)], Vector3.zero, 0.8f);
        if (dead == true)
            yield break;
        // Starting at 180 forces at least one turning step.
        float angle = 180f;
        float attackTimeout = 0;
        Vector3 compVelocity;
        // Loops while the zombie is alive and faces more than 5 degrees away or turn time remains.
        while ((angle > 5 || !(attackTimeout >= attackTurnTime)) && !dead)
        {
            attackTimeout += Time.deltaTime;
            angle = Mathf.Abs(RotateTowardsPosition(target.position, rotateSpeed));
            // Scales the run speed by how well the enemy faces the player: 45 degrees off gives
            // 0.5, and 90 or more gives 0, so it turns in place.
            float attackCoeff = Mathf.Clamp01((90 - angle) / 90);
            this.animation.Play(animationNameRUN);
            this.animation[animationNameRUN].speed = 2;
            compVelocity = this.transform.TransformDirection(Vector3.forward * attackSpeed * attackCoeff);
            characterController.SimpleMove(compVelocity);
            yield return null;
        }
        float extraTimer = 0;
        bool playerOffAngle = false;
        while (!(extraTimer >= extraRunTime) && !dead)
        {
            angle = RotateTowardsPosition(target.position, attackRotateSpeed);
            // Once the player has been more than 40 degrees off, the flag stays set and extraTimer
            // keeps counting until extraRunTime ends the chase.
            if (Mathf.Abs(angle) > 40)
                playerOffAngle = true;
            if (playerOffAngle)
                extraTimer += Time.deltaTime;
            compVelocity = this.transform.TransformDirection(Vector3.forward * attackSpeed);
            characterController.SimpleMove(compVelocity);
            Vector3 punchWorldPos = this.transform.TransformPoint(punchPosition);
            if (Time.time > lastPunchTime + 0.3f && (punchWorldPos - target.position).magnitude < punchRadius)
            {
                this.animation.CrossFade(animationNamePUNCH);
                this.animation[animationNamePUNCH].speed = 1;
                yield return new WaitForSeconds(0.5f);
                // The array layout matches ApplyDamage: index 0 holds the damage amount and index
                // 1 holds the hit-effect flag.
                target.SendMessageUpwards("ApplyDamage", new object[2]
                {
                    AttackingDamage,
                    true
                }, SendMessageOptions.DontRequireReceiver);
                lastPunchTime = Time.time;
            }
            else
            {
                if (!dead)
                    this.animation.Play(animationNamePUNCH);
            }
            // Stops when the enemy is blocked or slowed: with attackSpeed 4.5, any speed under
            // 1.35 ends the attack.
            if (!(characterController.velocity.magnitude >= attackSpeed * 0.3f))
                break;
            yield return null;
        }
        isAttacking = false;
    }

    /// <summary>
    /// Returns the full signed yaw to the target in degrees, positive to the right, but turns by at
    /// most rotateSpeed times deltaTime. For a target 30 degrees right with speed 120 and a delta
    /// of 0.1, it turns 12 degrees and returns 30.
    /// </summary>
    public float RotateTowardsPosition(Vector3 targetPos, float rotateSpeed)
    {
        Vector3 relative = this.transform.InverseTransformPoint(targetPos);
        float angle = (float)(Mathf.Atan2(relative.x, relative.z) * 180.0 / Mathf.PI);
        float maxRotation = rotateSpeed * Time.deltaTime;
        float clampedAngle = Mathf.Clamp(angle, -maxRotation, maxRotation);
        this.transform.Rotate(0, clampedAngle, 0);
        return angle;
    }

    /// <summary>
    /// Updates the gamemanager counters, spawns deadobject and plays a random death clip, then
    /// destroys the enemy after two seconds so the death animation can play.
    /// </summary>
    public IEnumerator killme()
    {
        dead = true;
        gamemanager.zombies -= 1;
        gamemanager.SCORE += 1;
        isAttacking = false;
        UnityEngine.Object.Instantiate(deadobject, this.transform.position, this.transform.rotation);
        AudioSource.PlayClipAtPoint(deathSounds[UnityEngine.Random.Range(0, deathSounds.Length)], this.transform.position);
        this.animation.Play(animationNameDEAD);
        this.animation[animationNameDEAD].speed = 2;
        yield return new WaitForSeconds(2);
        UnityEngine.Object.Destroy(this.gameObject);
    }

    public AudioSource PlayAudioClip(AudioClip clip, Vector3 position, float volume)
    {
        // A temporary object carries the clip and is destroyed once the clip's length has elapsed.
        GameObject audioGameObject = new GameObject("One shot audio");
        audioGameObject.transform.position = position;
        AudioSource audioSource = (AudioSource)audioGameObject.AddComponent(typeof(AudioSource));
        audioSource.maxDistance = 0;
        audioSource.clip = clip;
        audioSource.volume = volume;
        audioSource.Play();
        UnityEngine.Object.Destroy(audioGameObject, clip.length);
        return audioSource;
    }

    /// <summary>
    /// Copies world position and rotation, then recurses into destination children by matching
    /// names under src; a child with no same-named source keeps its pose.
    /// </summary>
    public static void CopyTransformsRecurse(Transform src, Transform dst)
    {
        dst.position = src.position;
        dst.rotation = src.rotation;
        Transform dstChild = null;
        foreach (object item in dst)
        {
            object current = item;
            if (!(current is Transform))
                current = RuntimeServices.Coerce(current, typeof(Transform));
            dstChild = (Transform)current;
            Transform child = src.Find(dstChild.name);
            if (child)
            {
                CopyTransformsRecurse(child, dstChild);
            }
        }
    }

    public void ApplyDamage(object[] Arr)
    {
        // A true flag makes the player object show the hit effect before any health check.
        if (RuntimeServices.EqualityOperator(Arr[1], true))
        {
            if (!playerObject)
                playerObject = GameObject.FindWithTag("Player");
            if (useHitEffect)
                playerObject.BroadcastMessage("HitEffect");
        }
        // Damage that arrives after health reaches zero is ignored, so killme starts only once.
        if (!(baddyhealth > 0))
            return;
        // With 75 health and 10 damage per hit, seven hits leave 5 health and the eighth takes it
        // to -5, which triggers killme.
        baddyhealth = RuntimeServices.UnboxInt32(RuntimeServices.InvokeBinaryOperator("op_Subtraction", baddyhealth, Arr[0]));
        if (!(baddyhealth > 0))
            StartCoroutine_Auto(killme());
    }

    public void OnDrawGizmosSelected()
    {
        // Yellow shows the punch sphere and red shows the attack-trigger range.
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(this.transform.TransformPoint(punchPosition), punchRadius);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.transform.position, attackDistance);
    }

    public void Main()
    {
        characterController = (CharacterController)GetComponent(typeof(CharacterController));
    }
}
