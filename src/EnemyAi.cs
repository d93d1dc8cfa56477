/*
 * Drives an enemy that patrols a waypoint graph, then chases and shoots the object tagged Player
 * once it is within chaseRange and in line of sight. It also takes damage through ApplyDamage and
 * dies. Start launches Patrol, which hands control to AttackPlayer; that in turn waits on
 * InstantiateBullet or SearchPlayer, and each returns to its caller when done. These coroutines
 * share target, nextFire and the dead flag, which ends patrolling once killme sets it.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class EnemyAi : MonoBehaviour
{
	public AudioClip[] deathSounds;
	public int baddyhealth = 9;
	private bool dead = false;
	public GameObject deadobject;
	private object attack2Length;
	public Transform player;
	public Transform shoothand;
	public int speed = 3;
	public GameObject fireBall;
	public float rotationSpeed = 5.0f;
	public float chaseRange = 40.0f;
	public float shootAngle = 4.0f;
	public float shootRange = 5.0f;
	public float delayShootTime;
	public float NextWaypointDistance = 2.0f;
	private Transform target;
	public object tempAttackTime;
	private float nextFire = 0;
	public GameObject gunLIGHT;
	public AudioClip gunSOUND;
	public string animationNameRELOAD;
	public string animationNameWALK;
	public string animationNameIDLE;
	public string animationNameRUN;
	public string animationNameHIT;
	public GameObject playerObject;
	public bool useHitEffect = true;
	
	public virtual void Awake ()
	{
		// Awake runs before Start, so target is set before Patrol first uses it; FindWithTag
		// yields null without a Player-tagged object, and reading transform then throws.
		tempAttackTime = animation[animationNameRELOAD].clip.length;
		target = GameObject.FindWithTag("Player").transform;
	}

	public virtual void Start ()
	{
		StartCoroutine(Patrol());

		// A higher layer overrides lower ones, so the hit clip on layer 3 shows over walk (2) and
		// idle or reload (1).
		animation[animationNameHIT].layer = 3;
		animation[animationNameIDLE].layer = 1;
		animation[animationNameWALK].layer = 2;
		animation[animationNameRELOAD].layer = 1;
	}

	public virtual IEnumerator Patrol ()
	{
		var curWayPoint = AutoWayPoint.FindClosest(transform.position);
		while (true)
		{
			var waypointPosition = curWayPoint.transform.position;
 
			// Advancing at NextWaypointDistance (default 2) happens before MoveTowards stops at
			// 0.5, so the enemy never halts on a waypoint.
			if (Vector3.Distance(waypointPosition,transform.position) < NextWaypointDistance)
			{
				curWayPoint = PickNextWayPoint(curWayPoint);				
			}
			// Patrol is suspended until the whole attack coroutine finishes, then resumes toward
			// the same waypoint.
			if (CanSeeTarget ())
				yield return StartCoroutine("AttackPlayer");
			
			if(!dead){
				MoveTowards(waypointPosition);
				
				yield return null;
			}
			else
				yield break;
		}
	}
	
	public virtual bool CanSeeTarget ()
	{
		// The cheap distance test comes first, so the raycast only runs within range.
		if (Vector3.Distance(transform.position, target.position) > chaseRange)
			return false;
			
		RaycastHit hit;
		// If the line hits something, the player is visible only when that something is the
		// target; an unobstructed line also counts as visible.
		if (Physics.Linecast(transform.position, target.position, out hit))
			return hit.transform == target;
		else if (Physics.Linecast(transform.position,target.position))
			return false;
			
		return true;
	}
	
	public virtual IEnumerator AttackPlayer ()
	{
		var lastVisiblePlayerPosition = target.position;
		
		while (true)
		{
			if (target == null)
				break;
			var distance = Vector3.Distance(transform.position, target.position);
			// The chase is dropped past three times chaseRange, 120 units with the default 40.
			if (distance > chaseRange*3)
				break;
			lastVisiblePlayerPosition = target.position;
			
			if (distance>shootRange){
				MoveTowards(lastVisiblePlayerPosition);
		
			}
				
			if (distance <= shootRange)
			{
				RotateTowards(lastVisiblePlayerPosition);
				if (CanSeeTarget ())
				{
					// Turning off run lets the reload clip play while standing to shoot.
					animation["run"].enabled = false;
					yield return StartCoroutine("InstantiateBullet");
				}
			}
			else
			{
				// Out of shoot range, the enemy searches the last seen spot for up to 3 seconds
				// and leaves the attack if the player is still hidden.
				yield return StartCoroutine("SearchPlayer", lastVisiblePlayerPosition);
				if (!CanSeeTarget ())
					break;
			}
		
			yield return null;
		}
	}

	public virtual IEnumerator InstantiateBullet ()
	{
		// Calls within 2 seconds of the last shot return at once without firing.
		if(Time.time > nextFire){
		animation.Play(animationNameRELOAD);
		animation[animationNameRELOAD].speed = 2;
		animation.wrapMode = WrapMode.Once;
		nextFire = Time.time+2; //to slow down the shooting
		StartCoroutine(lightFLASH());
		Instantiate(fireBall, shoothand.transform.position, shoothand.transform.rotation);
		yield return null;
		}
	}
	
	public virtual IEnumerator lightFLASH() //help function for lightblink on weapon
	{
		gunLIGHT.SetActiveRecursively (true);
		Play (gunSOUND, 0.5f);
		yield return new WaitForSeconds (0.1f);
		gunLIGHT.SetActiveRecursively (false);
	}
	
	/// <summary>
	/// The clip plays at the world origin, not at the enemy.
	/// </summary>
	public static void Play (AudioClip sound, float volume){
		AudioSource.PlayClipAtPoint (sound, Vector3.zero, volume);
	}	

	public virtual IEnumerator SearchPlayer (Vector3 position)
	{
		float timeOut = 3.0f; // Search for 3 seconds
		while (timeOut > 0)
		{
			MoveTowards(position);
			if (CanSeeTarget())
				break;
			timeOut -= Time.deltaTime;
			yield return null;
		}
	}

	public virtual void RotateTowards (Vector3 position)
	{
		var direction = position - transform.position;
		direction.y = 0;
		if (direction.magnitude < 0.1f)
			return;
			
		// Each frame turns a fraction rotationSpeed*deltaTime of the way, e.g. 5*0.02 = 0.1.
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);
		transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
	}

	public virtual void MoveTowards (Vector3 position)
{
	var direction = position - transform.position;
	direction.y = 0;

	if (direction.magnitude < 0.5f)  // Arrived at waypoint
		return;
	transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);
	transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
	var forward = transform.TransformDirection(Vector3.forward);
	// The dot of facing and target direction, clamped to 0..1, scales speed: at 60° off, 3*0.5 =
	// 1.5, and at 90° or more it is 0, so the enemy turns in place first.
	var speedFactor = Vector3.Dot(forward, direction.normalized);
	speedFactor = Mathf.Clamp01(speedFactor);
	direction = forward * speed * speedFactor;
	((CharacterController)GetComponent(typeof(CharacterController))).SimpleMove(direction);

	animation.Play("run");
}

	public virtual AutoWayPoint PickNextWayPoint (AutoWayPoint currentWaypoint)
{
	var forward = transform.TransformDirection(Vector3.forward);

	AutoWayPoint closestWaypoint = currentWaypoint;
	// -10 lies below any dot product (minimum -1), so the first connected waypoint other than the
	// current one always replaces it.
	float closestAngle = -10;
	foreach (AutoWayPoint connected in currentWaypoint.connected)
	{
		Vector3 direction = Vector3.Normalize(connected.transform.position - transform.position);
		float angle = Vector3.Dot(direction, forward);
		// The waypoint most in front wins; with no other neighbour the current one is returned.
		if (angle > closestAngle && connected != currentWaypoint)
		{
			closestAngle = angle;
			closestWaypoint = connected;
		}
		
	}
	return closestWaypoint;
}
	
// Debug
	
public virtual void OnDrawGizmosSelected ()
{
	Gizmos.color = Color.red;
	Gizmos.DrawWireSphere(transform.position, shootRange);
	Gizmos.color = Color.blue;
	Gizmos.DrawWireSphere(transform.position, chaseRange);
	
}

public virtual void ApplyDamage(object[] Arr)
	{
		
		// Arr[0] is the damage amount and Arr[1] a boxed flag choosing whether the player's
		// HitEffect is broadcast.
		if ( Equals(Arr[1], true) ){
		if ( !playerObject )
		playerObject =  GameObject.FindWithTag("Player");
		
		if ( useHitEffect )
		playerObject.BroadcastMessage("HitEffect");
		}
		if ( baddyhealth <= 0)
		return;
		// Fractional damage rounds to even: 9 - 2.5 = 6.5 becomes 6.
		baddyhealth = System.Convert.ToInt32(baddyhealth - System.Convert.ToDouble(Arr[0]));
		if (baddyhealth <= 0)
		StartCoroutine(killme());
		animation.Play( animationNameHIT );
	
		if ( baddyhealth <= 0 & !dead )   
			StartCoroutine(killme());
		
	}
	
public virtual IEnumerator killme(){

	// Setting dead first makes Patrol end at its next check.
	dead = true;

	//COPIES ON DEATH
	Instantiate(deadobject,transform.position,transform.rotation);
	// The int overload of Random.Range excludes its upper bound, so any clip index can be chosen.
	AudioSource.PlayClipAtPoint(deathSounds[Random.Range(0,deathSounds.Length)],transform.position);
	
	Destroy(gameObject);
	yield return new WaitForSeconds(7);
	Destroy(gameObject);

}
}
