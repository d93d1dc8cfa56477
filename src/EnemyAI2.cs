/*
 * Runs an enemy with Unity's legacy Animation component. After a start animation it patrols a
 * graph of AutoWayPoint nodes, and when the player is in range and visible it pauses the patrol
 * for an attack loop. That loop closes in, fires a projectile prefab on a cooldown, and searches
 * the player's last known spot. ApplyDamage lowers health, and killme sets the shared dead flag
 * that ends every loop before it replaces the enemy with a corpse object.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class EnemyAI2 : MonoBehaviour {
	public AudioClip[] deathSounds;
	public int baddyhealth = 9;
	private bool dead = false;
	public GameObject deadobject;
	private object attack2Length;
	public Transform player;
	public Transform[] shoothand;
	public int speed = 3;
	public GameObject fireBall;
	public float rotationSpeed = 5.0f;
	public float chaseRange = 15.0f;
	public float shootAngle = 4.0f;
	public float shootRange = 5.0f;
	public float delayShootTime;
	public float NextWaypointDistance = 2.0f;
	private Transform target;
	public object tempAttackTime;
	private float nextFire;
	public GameObject gunLIGHT;
	public string animationNameRELOAD= "reload";
	public string animationNameWALK = "walk";
	public string animationNameIDLE = "idle";
	public string animationNameRUN = "run";
	public string animationNameHIT = "hit";
	public string animationNameSHOOT = "shoot";
	public string animationNameDEAD = "death";
	public string animationNameSTART = "start";
	public GameObject playerObject;
	public bool useHitEffect = true;
	 public void Awake () {
	      // The shoot clip length is kept as a boxed object. Both lookups need that clip and an
	      // object tagged "Player" to exist.
	      tempAttackTime = animation[animationNameSHOOT].clip.length;
	      target = GameObject.FindWithTag("Player").transform;
	 }
	 public IEnumerator Start () {
	 	animation.Play(animationNameSTART );
		yield return new WaitForSeconds (1);
		StartCoroutine (Patrol ());
		// These layers are set only after the one-second wait and after Patrol has started.
		animation[animationNameHIT ].layer = 3;
		animation[animationNameIDLE].layer = 1;
		animation[animationNameWALK].layer = 2;
		animation[animationNameRELOAD].layer = 1;
	 }
	 public IEnumerator Patrol () {
	 	AutoWayPoint curWayPoint = AutoWayPoint.FindClosest (transform.position);
        while (true) {
            Vector3 waypointPosition = curWayPoint.transform.position;
            if (Vector3.Distance (waypointPosition, transform.position) < NextWaypointDistance)
                curWayPoint = PickNextWayPoint (curWayPoint);
            if (CanSeeTarget ())
                yield return StartCoroutine ("AttackPlayer");
		if (!dead) {
            MoveTowards (waypointPosition);
            yield return null;
    		} else {
            yield break;
    		}
        }
	}
	public bool CanSeeTarget () {
	    // Sight needs two things: range, and a line that is clear or whose first hit is the
	    // target's own transform. With chaseRange 15 and the player 10 units away behind nothing,
	    // the result is true.
	    if((Vector3.Distance(transform.position, target.position) <= chaseRange )){
		        RaycastHit hit;
		        if(Physics.Linecast(transform.position, target.position, out hit)) {
			            return hit.transform == target;
		        } else if(!Physics.Linecast(transform.position, target.position)){
			           return true;
		         }
		}

	    return false;
	}
	        
	 public IEnumerator AttackPlayer () {
	 Vector3 lastVisiblePlayerPosition = target.position;
         while (true) {
            if (target == null || dead) {
            	yield break;
            }
            float distance = Vector3.Distance(transform.position, target.position);
			// With the default chaseRange of 15, the pursuit gives up past 45 units.
			if (distance > chaseRange*3) yield break;
			lastVisiblePlayerPosition = target.position;
            if (distance > shootRange){
				MoveTowards (lastVisiblePlayerPosition);
			}
	        if (distance <= shootRange) {
	            RotateTowards (lastVisiblePlayerPosition);
				if (CanSeeTarget()) {
					animation["run"].enabled = false;
					yield return StartCoroutine("InstantiateBullet");
	            }
	        } else {
	            // Outside shootRange, each pass both steps toward the player and runs up to three
	            // seconds of searching. SearchPlayer returns on the next frame if the player is
	            // still visible.
	            yield return StartCoroutine ("SearchPlayer", lastVisiblePlayerPosition);
				if(!CanSeeTarget()) yield break;
	        }
			yield return null;
		}
	}

public IEnumerator InstantiateBullet (){
	// The cooldown works like this: at time 10 with delayShootTime 0.5, the next shot is allowed
	// after 10.5. When the cooldown blocks a shot, this coroutine ends at once without waiting a
	// frame.
	if(Time.time > nextFire && !dead){
		animation.Play(animationNameRELOAD);
		animation[animationNameRELOAD].speed = 2;
		animation.wrapMode = WrapMode.Once;
		nextFire = Time.time + delayShootTime;
		StartCoroutine(lightFLASH());
		Transform hand = shoothand[Random.Range(0, shoothand.Length)]; //Select random Blaster position to fire.
		Instantiate(fireBall, hand.position, hand.rotation); //Spawn bullet prefab at blaster transform position and rotation.
		yield return null;
	}
}


public IEnumerator lightFLASH () {
	gunLIGHT.SetActiveRecursively(true);
	yield return new WaitForSeconds (0.2f);
	gunLIGHT.SetActiveRecursively(false);
}

/// <summary>
/// Plays the clip at the world origin, not at the enemy.
/// </summary>
public static void Play (AudioClip sound, float volume) {
	AudioSource.PlayClipAtPoint (sound, Vector3.zero, volume);
}

	
	 public IEnumerator SearchPlayer (Vector3 position) {
	       float timeOut = 3.0f;
	
	       while(timeOut > 0 && !dead)
	       {
	           MoveTowards(position);

	    
	           if (CanSeeTarget())
	               break;
	       timeOut -= Time.deltaTime;
	       yield return null;
	       }
	
	}
	public void RotateTowards (Vector3 position){
	       Vector3 direction = position - transform.position;
	       direction.y = 0;
	       // A horizontal distance under 0.1 is ignored, which avoids LookRotation of a near-zero
	       // vector.
	       if (direction.magnitude < 0.1f)
	       {
	           return;
	       }

	      // Each frame moves a fraction rotationSpeed*deltaTime of the way. At 5 and 0.02 that is
	      // 10%.
	      transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);

	      transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);

	}

	 public void MoveTowards(Vector3 position) {
	       Vector3 direction = position - transform.position;
	       direction.y = 0;
	       if (direction.magnitude < 0.5f)
	       {
	           return;
	       }
	      transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);

	      transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);

	
	      Vector3 forward = transform.TransformDirection(Vector3.forward);
	      // Speed scales with how well the enemy faces its goal. At 60 degrees off, the dot is
	      // 0.5, so speed 3 gives 1.5 per second. Facing away clamps to 0, so the enemy turns in
	      // place.
	      float speedFactor = Vector3.Dot(forward, direction.normalized);

	      speedFactor = Mathf.Clamp01(speedFactor);
	      direction = forward * speed * speedFactor;
         (GetComponent(typeof(CharacterController)) as CharacterController).SimpleMove(direction);
		animation.Play("run");
	}
	
	 public AutoWayPoint PickNextWayPoint (AutoWayPoint currentWaypoint) {
	      Vector3 forward = transform.TransformDirection(Vector3.forward);
	
	      AutoWayPoint bestWaypoint = currentWaypoint;
	      // Starting below the minimum dot of -1 means any connected waypoint other than the
	      // current one wins. With no such neighbour, the current waypoint is returned.
	      float bestDot = -10.0f;
	
	      foreach (AutoWayPoint waypoint in currentWaypoint.connected) {
	
	          Vector3 direction = (waypoint.transform.position - transform.position).normalized;
			  float dot = Vector3.Dot(direction, forward);
	          if (dot > bestDot && waypoint != currentWaypoint) {
	              bestDot = dot;
	              bestWaypoint = waypoint;
	          }
	      }

	      return bestWaypoint;
	}
	 public void OnDrawGizmosSelected (){
	        Gizmos.color = Color.red;
	        Gizmos.DrawWireSphere(transform.position, shootRange);
	
	        Gizmos.color = Color.blue;
	        Gizmos.DrawWireSphere(transform.position, chaseRange);
	}
public void ApplyDamage(object[] Arr){
	// Arr[0] is the damage amount and Arr[1] a flag. When the flag is true, HitEffect is broadcast
	// to the player.
	if(Equals(Arr[1], true)){
		if(!playerObject) playerObject = GameObject.FindWithTag("Player");
		if(useHitEffect){
	playerObject.BroadcastMessage("HitEffect");
	}
	}
	if(!(0<baddyhealth))return;
	// The result is truncated toward zero, so health 9 minus 2.5 gives 6.
	baddyhealth  = (int)(baddyhealth - System.Convert.ToDouble(Arr[0]));
	
	// killme sets dead before its first yield, so the hit animation and the second check below are
	// skipped for this call.
	if (0 >= baddyhealth) StartCoroutine(killme());
	if (!dead) animation.Play(animationNameHIT);
	
	if (0 >= baddyhealth && !dead) StartCoroutine(killme());
}

public IEnumerator killme() {
	dead = true;
	// A random clip plays at the enemy's position. After two seconds of the death animation at
	// four times speed, deadobject is spawned and this object is destroyed.
	AudioSource.PlayClipAtPoint(deathSounds[Random.Range(0, deathSounds.Length)], transform.position);
	animation.Play(animationNameDEAD);
	     	animation[animationNameDEAD].speed = 4;
yield return new WaitForSeconds (2);
	      Instantiate(deadobject, transform.position, transform.rotation);
	      Destroy(gameObject);
	      
}
}
