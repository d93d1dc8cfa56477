/*
 * Drives an enemy that walks a waypoint graph until the player is in chase range and in line of
 * sight, then chases, turns to face the player and fires projectiles, and dies after taking enough
 * damage. Start launches the Patrol coroutine, which hands control to AttackPlayer while it runs;
 * AttackPlayer in turn waits on InstantiateBullet or SearchPlayer. All walking goes through
 * MoveTowards, which steers on the horizontal plane and drives a CharacterController. The dead
 * flag, set only by killme, is checked by each loop so that patrol, attack and search stop once
 * death begins.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class EnemyController2 : MonoBehaviour
{

		public AudioClip[] deathSounds;
		/// <summary>
		/// Hit points; ApplyDamage subtracts from this and starts killme once it drops to zero or
		/// below.
		/// </summary>
		public int baddyhealth = 9;
		private bool dead = false;

		public GameObject deadobject;

		private object attack2Length;

		public Transform player;

		public Transform[] shoothand;

		public int speed = 3;

		public GameObject fireBall;

		public float rotationSpeed = 5;

		public float chaseRange = 15f;
		public float shootAngle = 4f;
		public float shootRange = 5f;

		public float delayShootTime;

		public float NextWaypointDistance = 2.0f;
		private Transform target;


		public object tempAttackTime;
		private float nextFire = 0;

		// animations
		public GameObject gunLIGHT;

		public string animationNameRELOAD;

		public string animationNameWALK;

		public string animationNameIDLE;

		public string animationNameRUN;

		public string animationNameHIT;

		public string animationNameSHOOT;

		public string animationNameDEAD;

		public string animationNameSTART;

		public GameObject playerObject;

		public bool useHitEffect = true;


	

		public virtual void Awake ()
		{
				tempAttackTime = animation[animationNameSHOOT].clip.length;
				// Looked up once here; CanSeeTarget and AttackPlayer read it every frame, so an
				// object tagged Player must exist when Awake runs.
				target = GameObject.FindWithTag("Player").transform;
		}

		public virtual void Start()
		{		
				StartCoroutine( Patrol() );
		
				// A higher layer takes priority: the hit reaction on layer 3 overrides walk on 2,
				// which overrides idle and reload on 1.
				animation[animationNameHIT].layer = 3;
				animation[animationNameIDLE].layer = 1;
				animation[animationNameWALK].layer = 2;
				animation[animationNameRELOAD].layer = 1;
		}
		
		public virtual IEnumerator Patrol() 
		{
					
				// Patrol begins at the waypoint nearest the enemy's starting position.
				AutoWayPoint curWayPoint = AutoWayPoint.FindClosest(transform.position);
		
				while(true) {		
					
						Vector3 waypointPosition = curWayPoint.transform.position;
				
						// Once within NextWaypointDistance (2 units by default) of the current
						// waypoint, the next one is chosen before moving on.
						if (Vector3.Distance(waypointPosition, transform.position) < NextWaypointDistance)
								curWayPoint = PickNextWayPoint(curWayPoint);
				
						// Patrol is suspended here until AttackPlayer finishes: the player got
						// beyond three times chaseRange, was not found after a search, or the
						// enemy died.
						if(CanSeeTarget ())
								yield return StartCoroutine( "AttackPlayer" );
							
						if(!dead)
							{
								MoveTowards(waypointPosition);
								yield return null;
							}
						else
							yield break;
					}
		}
		
	public virtual bool CanSeeTarget () {
			// Beyond chaseRange (15 by default) the player counts as unseen, whatever the
			// geometry.
			if (Vector3.Distance(transform.position, target.position) > chaseRange)
				return false;
		
			RaycastHit hit;
		
			// When the line to the player hits something, the player is visible only if that first
			// hit is the player's own transform; when nothing is hit at all, the player also
			// counts as visible.
			if (Physics.Linecast(transform.position, target.position, out hit)) 
				return hit.transform == target;
			else if (!Physics.Linecast(transform.position, target.position))
				return true;

			return false;
	}

	public virtual IEnumerator AttackPlayer ()
		{		
	
			Vector3 lastVisiblePlayerPosition = target.position;
			
			while(true) {
		
			if (!target || dead)
				yield break;
		
			float distance = Vector3.Distance(transform.position, target.position);
				// With chaseRange 15, pursuit is dropped once the player is more than 45 units
				// away.
				if (distance > chaseRange*3) yield break;
		
			lastVisiblePlayerPosition = target.position;
		
			// Beyond shootRange the enemy steps toward the player and then runs SearchPlayer
			// toward that spot; the attack ends if the player is still not visible afterwards.
			if (distance > shootRange)
				MoveTowards(lastVisiblePlayerPosition);
		
			if (distance <= shootRange) {
				RotateTowards(lastVisiblePlayerPosition);
				
				if(CanSeeTarget())
				{
								animation["run"].enabled=false;
								yield return StartCoroutine( "InstantiateBullet" );
				}
			}
			else {
				yield return StartCoroutine("SearchPlayer", lastVisiblePlayerPosition);
								
				if (!CanSeeTarget())
					yield break;
			}
		
			yield return null;
			}
		}
		
		public virtual IEnumerator InstantiateBullet() 
		{
				// Shots are rate-limited: with delayShootTime 1, a shot at time 10 blocks further
				// shots until time 11, and calls inside that window return at once.
				if(Time.time > nextFire && !dead)
						{		
								animation.Play (animationNameRELOAD);
								animation[animationNameRELOAD].speed=2;
								animation.wrapMode = WrapMode.Once;

								nextFire = Time.time + delayShootTime;	
								StartCoroutine( lightFLASH() );
						
								// Random.Range with int arguments excludes the upper bound, so the
								// index stays within the array.
								Transform theShootHand = shoothand[Random.Range(0,shoothand.Length)];
						
								Instantiate( fireBall, theShootHand.transform.position, theShootHand.transform.rotation);

								
								yield return null;	
						 }
		}
		

		public virtual IEnumerator lightFLASH()
		{
				gunLIGHT.SetActiveRecursively( true );
				yield return new WaitForSeconds(0.2f);
				gunLIGHT.SetActiveRecursively( false );
		}
		
		/// <summary>
		/// Plays the clip at the world origin, not at the enemy.
		/// </summary>
		public static void Play ( AudioClip sound, float volume ) {
			AudioSource.PlayClipAtPoint ( sound, Vector3.zero, volume );
		}

		

		public virtual IEnumerator SearchPlayer ( Vector3 position )
		{
				float timeOut = 3.0f;
				
				// Gives up after 3 seconds of frame time, about 180 frames at 60 fps, or as soon
				// as the player is seen.
				while (timeOut > 0 && !dead) {
				
						MoveTowards(position);
						
						if (CanSeeTarget())
								yield break;

						timeOut -= Time.deltaTime;
						yield return null;
				}
		}
		
		public virtual void RotateTowards ( Vector3 position )
		{
			Vector3 directionToPosition = (position - transform.position);
			directionToPosition.y = 0;
		
			// Within 0.1 units horizontally there is no usable direction for LookRotation, so no
			// turn is made.
			if ( directionToPosition.magnitude < 0.1f )
				return;
		
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(directionToPosition), rotationSpeed * Time.deltaTime);
			// Zeroing x and z keeps the enemy upright after the slerp.
			transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
		}

		public virtual void MoveTowards ( Vector3 position ) {
	
				Vector3 directionToPosition = (position - transform.position);
				directionToPosition.y = 0;
		
				// Within 0.5 units horizontally the enemy neither turns nor moves, and the run
				// animation is not restarted.
				if (directionToPosition.magnitude < 0.5f)
						return;

				transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(directionToPosition), rotationSpeed * Time.deltaTime);
				transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
				
				
				// Then compute the movement speed and move the enemy accordingly
				Vector3 forward = transform.TransformDirection(Vector3.forward);
				// Speed scales with how directly the enemy faces the target: straight ahead gives
				// 1, 60 degrees off gives 0.5, and 90 degrees or more clamps to 0, so it turns in
				// place.
				float speedModifier = Vector3.Dot( forward , directionToPosition.normalized);
				speedModifier =  Mathf.Clamp01(speedModifier);
				
				// SimpleMove takes a velocity in units per second and applies gravity itself.
				directionToPosition = forward * speed * speedModifier;
				
				((CharacterController)GetComponent (typeof(CharacterController))).SimpleMove(directionToPosition);
		
				animation.Play("run");

	}
		public virtual AutoWayPoint PickNextWayPoint ( AutoWayPoint currentWaypoint ) {
		
			Vector3 forward = transform.TransformDirection(Vector3.forward);
		
			AutoWayPoint best = currentWaypoint;
			// Starting below the smallest possible dot product (-1) means the first connected
			// waypoint other than the current one is always accepted.
			float bestDot = -10.0f;
		
			foreach (AutoWayPoint wayPoint in currentWaypoint.connected) {
			
				Vector3 directionToWayPoint = Vector3.Normalize(wayPoint.transform.position - transform.position);
			
				float dot = Vector3.Dot(directionToWayPoint, forward);
			
				// Keeps the connected waypoint most in line with the current facing; the current
				// one is returned only when it has no other connections.
				if (dot > bestDot && wayPoint != currentWaypoint) {
					bestDot = dot;
					best = wayPoint;
				}
			}
				
			return best;
		}
	
	public virtual void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, shootRange);
			
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere(transform.position, chaseRange);
		}
		


public virtual void ApplyDamage(object[] Arr)
	{

				// Arr[0] carries the damage amount and Arr[1] a flag; the player's HitEffect is
				// broadcast only when the flag is boolean true.
				if(object.Equals(Arr[1], true))
						{					
							
								if(!playerObject)
								playerObject=GameObject.FindWithTag("Player");
								
								if(useHitEffect)	
								playerObject.BroadcastMessage("HitEffect");
						}
	
	// Damage is ignored once health is already at or below zero.
	if(baddyhealth>0)
	{
		baddyhealth-=System.Convert.ToInt32(Arr[0]);
		
		if(baddyhealth<=0)
		StartCoroutine(killme());
		if(!dead)
		animation.Play(animationNameHIT);
		
		if(baddyhealth<=0 && dead==false)
		StartCoroutine(killme());
	}
	}
		
public virtual IEnumerator killme()
	{
			dead=true;
			
			AudioSource.PlayClipAtPoint(deathSounds[Random.Range(0,deathSounds.Length)],transform.position);
			
			// The death clip plays at four times speed, then after two seconds a replacement
			// object is spawned at the same pose and the enemy is destroyed.
			animation.Play(animationNameDEAD);
			animation[animationNameDEAD].speed = 4;
			yield return new WaitForSeconds(2.0f);
			
			Instantiate( deadobject, transform.position, transform.rotation);
			
			Destroy(gameObject);
	}
}
