using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class EnemyAI : MonoBehaviour
{
	/// <summary>
	/// One clip is picked at random by killme and played where the enemy died.
	/// </summary>
	public AudioClip[] deathSounds;

	/// <summary>
	/// Reduced by ApplyDamage. Once it is zero or below, further damage is ignored.
	/// </summary>
	public int baddyhealth = 9;

	/// <summary>
	/// Set by killme. ApplyDamage checks it before starting killme a second time.
	/// </summary>
	private bool dead;

	public GameObject deadobject;

	private object attack2Length;

	public Transform player;

	public Transform shoothand;

	public int speed = 3;

	public GameObject fireBall;

	public float rotationSpeed = 5f;

	public float chaseRange = 15f;

	public float shootAngle = 4f;

	public float shootRange = 5f;

	/// <summary>
	/// The wait in seconds between the Fire broadcasts sent by Shoot.
	/// </summary>
	public float delayShootTime;

	/// <summary>
	/// Horizontal-free distance to the current waypoint at which Patrol moves on to the next one.
	/// </summary>
	public float NextWaypointDistance = 2f;

	private Transform target;

	public object tempAttackTime;

	/// <summary>
	/// The Time.time before which Fire does nothing. Fire sets it two seconds ahead on each shot.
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
		// Stores the reload clip's length boxed as an object. This needs an animation state named
		// animationNameRELOAD to exist at Awake.
		tempAttackTime = base.animation[animationNameRELOAD].clip.length;
		// Needs an object tagged "Player" in the scene at Awake, or reading transform fails.
		target = GameObject.FindWithTag("Player").transform;
	}

	public virtual void Start()
	{
		StartCoroutine(Patrol());
		// In the legacy Animation system, higher layers take precedence. The hit reaction (3)
		// therefore overrides walking (2), and walking overrides idle and reload (1).
		base.animation[animationNameHIT].layer = 3;
		base.animation[animationNameIDLE].layer = 1;
		base.animation[animationNameWALK].layer = 2;
		base.animation[animationNameRELOAD].layer = 1;
	}

	public virtual IEnumerator Patrol()
	{
		AutoWayPoint curWayPoint = AutoWayPoint.FindClosest(base.transform.position);
		while (true)
		{
			Vector3 waypointPosition = curWayPoint.transform.position;
			if (Vector3.Distance(waypointPosition, base.transform.position) < NextWaypointDistance)
			{
				curWayPoint = PickNextWayPoint(curWayPoint);
			}
			if (CanSeeTarget())
			{
				// Patrol waits here until AttackPlayer ends, so waypoint movement pauses for the
				// whole attack.
				yield return StartCoroutine("AttackPlayer");
			}
			MoveTowards(waypointPosition);
			yield return null;
		}
	}

	public virtual bool CanSeeTarget()
	{
		if (Vector3.Distance(base.transform.position, target.position) > chaseRange)
		{
			return false;
		}
		RaycastHit hitInfo;
		// A linecast that hits something counts as a sighting only if the first hit is the target
		// itself. If nothing is hit, the second linecast also returns false, and the line is
		// treated as clear.
		return Physics.Linecast(base.transform.position, target.position, out hitInfo) ? (hitInfo.transform == target) : !Physics.Linecast(base.transform.position, target.position);
	}

	public virtual IEnumerator AttackPlayer()
	{
		Vector3 lastVisiblePlayerPosition = target.position;
		while (true)
		{
			if (!(target == null))
			{
				float distance = Vector3.Distance(base.transform.position, target.position);
				// Pursuit ends only at three times the detection range. With chaseRange 15, the
				// enemy gives up beyond 45 units.
				if (!(distance <= chaseRange * 3f))
				{
					break;
				}
				lastVisiblePlayerPosition = target.position;
				if (!(distance <= shootRange))
				{
					MoveTowards(lastVisiblePlayerPosition);
				}
				if (!(distance > shootRange))
				{
					RotateTowards(lastVisiblePlayerPosition);
					if (CanSeeTarget())
					{
						base.animation["run"].enabled = false;
						yield return StartCoroutine("Shoot");
					}
				}
				else
				{
					// Out of shooting range, the enemy first steps toward the player, then spends
					// up to three seconds walking to the last known position. It abandons the
					// attack if the player is still not visible afterwards.
					yield return StartCoroutine("SearchPlayer", lastVisiblePlayerPosition);
					if (!CanSeeTarget())
					{
						break;
					}
				}
				yield return null;
				continue;
			}
			break;
		}
	}

	public virtual IEnumerator Shoot()
	{
		base.animation.CrossFade(animationNameRELOAD, 0.3f);
		base.animation[animationNameRELOAD].speed = 3f;
		yield return new WaitForSeconds(0.2f);
		// Fire only shoots when Time.time is past nextFire, and each shot pushes nextFire two
		// seconds ahead. Of these five broadcasts, only those at least two seconds after the
		// previous shot spawn a fireball.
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
		if (!(Time.time <= nextFire))
		{
			base.animation.Play(animationNameRELOAD);
			base.animation[animationNameRELOAD].speed = 2f;
			base.animation.wrapMode = WrapMode.Once;
			nextFire = Time.time + 2f;
			StartCoroutine(lightFLASH());
			// The fireball starts at shoothand's pose, so its rotation sets the launch direction.
			Instantiate(fireBall, shoothand.transform.position, shoothand.transform.rotation);
			yield return null;
		}
	}

	public virtual IEnumerator lightFLASH()
	{
		gunLIGHT.SetActiveRecursively(true);
		yield return new WaitForSeconds(0.1f);
		gunLIGHT.SetActiveRecursively(false);
	}

	public static void Play(AudioClip sound, float volume)
	{
		// Plays at the world origin, not at the enemy.
		AudioSource.PlayClipAtPoint(sound, Vector3.zero, volume);
	}

	public virtual IEnumerator SearchPlayer(Vector3 position)
	{
		float timeOut = 3f;
		while (timeOut > 0f)
		{
			MoveTowards(position);
			if (CanSeeTarget())
			{
				break;
			}
			// Scaling by frame time makes the three-second budget independent of frame rate.
			// Seeing the target ends the search early.
			timeOut -= Time.deltaTime;
			yield return null;
		}
	}

	public virtual void RotateTowards(Vector3 position)
	{
		Vector3 direction = position - base.transform.position;
		// Flattening the direction keeps the turn to yaw only. The 0.1 threshold avoids
		// LookRotation on a near-zero vector.
		direction.y = 0f;
		if (!(direction.magnitude < 0.1f))
		{
			base.transform.rotation = Quaternion.Slerp(base.transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);
			// Clearing pitch and roll after Slerp keeps the body upright.
			base.transform.eulerAngles = new Vector3(0f, base.transform.eulerAngles.y, 0f);
		}
	}

	public virtual void MoveTowards(Vector3 position)
	{
		Vector3 direction = position - base.transform.position;
		direction.y = 0f;
		if (!(direction.magnitude < 0.5f))
		{
			base.transform.rotation = Quaternion.Slerp(base.transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);
			base.transform.eulerAngles = new Vector3(0f, base.transform.eulerAngles.y, 0f);
			Vector3 forward = base.transform.TransformDirection(Vector3.forward);
			// Speed scales with how well the body already faces the goal. Facing 90° or more away
			// gives 0, so the enemy turns in place before walking. Facing 60° away gives 0.5, or
			// half speed.
			float curSpeed = Vector3.Dot(forward, direction.normalized);
			curSpeed = Mathf.Clamp01(curSpeed);
			direction = forward * speed * curSpeed;
			((CharacterController)GetComponent(typeof(CharacterController))).SimpleMove(direction);
			// Plays only while still more than 0.5 horizontal units away from the goal.
			base.animation.Play("run");
		}
	}

	public virtual AutoWayPoint PickNextWayPoint(AutoWayPoint currentWaypoint)
	{
		Vector3 forward = base.transform.TransformDirection(Vector3.forward);
		AutoWayPoint bestWaypoint = currentWaypoint;
		// Any dot product of unit vectors lies in [-1, 1], so the first connected waypoint other
		// than the current one always beats this start value.
		float bestDot = -10f;
		IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(currentWaypoint.connected);
		while (enumerator.MoveNext())
		{
			object current = enumerator.Current;
			if (!(current is AutoWayPoint))
			{
				current = RuntimeServices.Coerce(current, typeof(AutoWayPoint));
			}
			AutoWayPoint waypoint = (AutoWayPoint)current;
			Vector3 dir = Vector3.Normalize(waypoint.transform.position - base.transform.position);
			UnityRuntimeServices.Update(enumerator, waypoint);
			float dot = Vector3.Dot(dir, forward);
			// The current waypoint is skipped. If it has no other connections, it is returned
			// unchanged.
			if (!(dot <= bestDot) && !(waypoint == currentWaypoint))
			{
				bestDot = dot;
				bestWaypoint = waypoint;
				UnityRuntimeServices.Update(enumerator, waypoint);
			}
		}
		return bestWaypoint;
	}

	public virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(base.transform.position, shootRange);
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(base.transform.position, chaseRange);
	}

	public virtual void ApplyDamage(object[] Arr)
	{
		// Arr[1] true triggers the player's hit effect. The player object is looked up by tag only
		// on first need and then cached.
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
		if (!(baddyhealth <= 0))
		{
			// Arr[0] is subtracted through the runtime's operator lookup and the result unboxed to
			// int. Health 9 minus damage 4 leaves 5.
			baddyhealth = RuntimeServices.UnboxInt32(RuntimeServices.InvokeBinaryOperator("op_Subtraction", baddyhealth, Arr[0]));
			if (baddyhealth <= 0)
			{
				StartCoroutine(killme());
			}
			base.animation.Play(animationNameHIT);
			base.animation[animationNameHIT].speed = 5f;
			if (baddyhealth <= 0 && !dead)
			{
				StartCoroutine(killme());
			}
		}
	}

	public virtual IEnumerator killme()
	{
		dead = true;
		Instantiate(deadobject, base.transform.position, base.transform.rotation);
		// Random.Range with int bounds excludes the maximum, so the index stays within
		// deathSounds.
		AudioSource.PlayClipAtPoint(deathSounds[UnityEngine.Random.Range(0, deathSounds.Length)], base.transform.position);
		// Destroy takes effect after the current frame, so the lines before it still run.
		UnityEngine.Object.Destroy(base.gameObject);
		yield return new WaitForSeconds(7f);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
