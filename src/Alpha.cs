/*
 * Drives an AI agent that wanders a navmesh, spots a tagged prey through a view cone backed by a
 * line-of-sight raycast, chases it and fires a timed attack. The path finder's repath callback
 * reads preyVisible and moves the state machine between Normal, Chase and Attacking. stateFilter,
 * installed as the machine's filter, recolours the cone and toggles pathing for each new state.
 * Update turns the body toward its current goal at a capped rate, resolves an attack once
 * attackTime has passed, and plays footsteps. When the Target dies, onKill turns the body into a
 * ragdoll, disables its scripts, schedules destruction and raises an alarm that depends on which
 * side the agent is on.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(NormalPathFinder))]
[RequireComponent(typeof(RigidbodyController))]
public class Alpha : MonoBehaviour {
	private const float turnSpeed = 5.0f;
	private const float visibilityRadius = 100.0f;
	private const float attackRadius = 60.0f;
	private const float attackTime = 1.25f;
	private const float attackCoolDown = 1.0f;
	/// <summary>
	/// A foot counts as forward while its local z in the animator's space is above this. A footstep
	/// plays when a foot drops from above it to at or below it.
	/// </summary>
	private const float footThreshold = -0.2f;
	
	public Animator anim;
	
	private NormalPathFinder pathFinder;
	private RigidbodyController controller;
	
	public GameObject highlighterPrefab;
	
	public Transform leftFoot;
	public Transform rightFoot;
	
	public bool braindead;
	
	public enum State {
		Normal,
		Chase,
		Attacking,
	};
	public StateMachine<State> FSM = new StateMachine<State>();
	
	/// <summary>
	/// Registry of live instances: each adds itself in Awake and removes itself in OnDestroy.
	/// </summary>
	public static List<Alpha> All = new List<Alpha>();
	
	void Awake() {
		All.Add(this);
		
		// Prey defaults to the Player-tagged object. SetFriendly replaces it with the Enemy-tagged
		// one.
		prey = GameObject.FindGameObjectWithTag("Player");
		if (friendly) {
			SetFriendly();
		}
		
		if (viewCone != null) {
			normalViewConeColor = viewCone.renderer.material.color;
			// The cone's half-angle is atan2(scale y, scale x), and its cosine is the smallest dot
			// product that still counts as inside. For example, scale y = 1 and x = 1 give 45°, so
			// the dot must exceed about 0.707.
			float a = Mathf.Atan2(viewCone.localScale.y, viewCone.localScale.x);
			viewConeDot = Mathf.Cos(a);
		}
		
		target.OnKill += onKill;
		pathFinder = GetComponent<NormalPathFinder>();
		controller = GetComponent<RigidbodyController>();
		pathFinder.Repath = repath;
		
		FSM.Filter = stateFilter;
		
		// Child colliders become triggers, so only the root collider blocks physically while the
		// agent is alive.
		foreach (Collider col in GetComponentsInChildren<Collider>()) {
			if (col.gameObject != gameObject) {
				col.isTrigger = true;
			}
		}
		// Only the root body is simulated. Child bodies stay kinematic until onKill releases them
		// as a ragdoll.
		foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>()) {
			body.isKinematic = body != rigidbody;
		}
	}
	
	/// <summary>
	/// Swaps the red and green channels of the cone colour and of every child material, so calling
	/// it twice swaps them back. The three-argument Color constructor sets alpha to 1.
	/// </summary>
	public void SetFriendly() {
		prey = GameObject.FindGameObjectWithTag("Enemy");
		Color c = normalViewConeColor;
		normalViewConeColor = new Color (c.g, c.r, c.b);
		friendly = true;
		foreach (Renderer ren in GetComponentsInChildren<Renderer>()) {
			Color cc = ren.material.color;
			ren.material.color = new Color (cc.g, cc.r, cc.b);
		}
	}
	
	private void OnDestroy() {
		All.Remove(this);
	}

	/// <summary>
	/// Attacking shows white, Chase brightens each channel by 0.2, and Normal restores the base
	/// colour. The path finder is off while attacking, so the agent stands still. The requested
	/// state is returned unchanged.
	/// </summary>
	private State stateFilter(State next) {
		Color c;
		switch (next) {
		case State.Attacking:
			c = Color.white;
			break;
		case State.Chase:
			c = new Color(normalViewConeColor.r + 0.2f, normalViewConeColor.g + 0.2f, normalViewConeColor.b + 0.2f, 1.0f);
			break;
		default:
			c = normalViewConeColor;
			break;
		}
		viewCone.renderer.material.color = c;
		
		pathFinder.enabled = next != State.Attacking;
		return next;
	}
	
	/// <summary>
	/// With prey in the cone, the current path is dropped. If the prey is within 60 units and the
	/// state has lasted over 1 second, the agent attacks; otherwise it chases toward the nearest
	/// navmesh point within 50 units of the prey. While chasing without cone sight, a clear raycast
	/// makes it stop and turn toward the prey. Once 5 seconds pass with no sighting, it falls back
	/// to Normal.
	/// </summary>
	private void repath() {
		bool pathed = false;
		float distance;
		bool visibleInCone, visibleOutsideCone;
		preyVisible(out distance, out visibleInCone, out visibleOutsideCone);
		
		if (visibleInCone) {
			pathFinder.Clear();
			
			if (distance < attackRadius && FSM.StateTime > attackCoolDown) {
				FSM.Change(State.Attacking);
			} else {
				FSM.Change(State.Chase);
				NavMeshHit navHit;
				if (NavMesh.SamplePosition(prey.transform.position, out navHit, 50.0f, -1)) {
					pathed = true;
					lastSpottedPrey = Time.time;
					pathFinder.Go(navHit.position);
				}
			}
		} else if (FSM.Current == State.Chase) {
			if (visibleOutsideCone) {
				pathed = true;
				controller.mode = RigidbodyController.Mode.Stop;
				targetRotation = rotationTo(prey.transform.position);
			} else if (Time.time - lastSpottedPrey > 5.0f) {
				FSM.Change(State.Normal);
			}
		}
		// This fallback needs the controller already stopped. Random.Range with int bounds returns
		// 0 to 4, so a random walk starts one time in five.
		if (!pathed && controller.mode == RigidbodyController.Mode.Stop && Time.time - lastSpottedPrey > 5.0f) {
			FSM.Change(State.Normal);
			if (Random.Range(0, 5) == 0)
				RandomWalk();
		}
	}
	
	public void Face(Vector3 dir, bool instant) {
		// Converts a direction to a yaw in radians measured from +z toward +x, matching Unity's Y
		// rotation. For example, dir (0,0,1) gives π/2 − π/2 = 0, and dir (1,0,0) gives 0 + π/2,
		// which is 90°.
		targetRotation = -Mathf.Atan2(dir.z, dir.x) + (Mathf.PI / 2.0f);
		if (instant)
			rotation = targetRotation;
	}
	
	/// <summary>
	/// Each try samples a point 100 units away in a random direction and snaps it to the navmesh
	/// within 30 units. The loop stops at the first try that leaves the path finder pathing. With
	/// tries of 0 or less it does nothing.
	/// </summary>
	public void RandomWalk(int tries = 1) {
		while (tries > 0) {
			NavMeshHit navHit;
			float angle = Random.Range(0.0f, 2.0f * Mathf.PI);
			if (NavMesh.SamplePosition(transform.position + new Vector3(Mathf.Cos(angle) * 100.0f, 0.0f, Mathf.Sin(angle) * 100.0f), out navHit, 30.0f, -1)) {
				pathFinder.Go(navHit.position);
				if (pathFinder.isPathing) {
					break;
				}
			}
			--tries;
		}
	}
	
	private float rotationTo(Vector3 pos) {
		Vector3 diff = pos - transform.position;
		return -Mathf.Atan2(diff.z, diff.x) + (Mathf.PI / 2.0f);
	}
	
	private bool preyVisible() {
		float distance;
		bool visibleInCone, visibleOutsideCone;
		preyVisible(out distance, out visibleInCone, out visibleOutsideCone);
		return visibleInCone;
	}
	
	private void preyVisible(out float distance, out bool visibleInCone, out bool visibleOutsideCone) {
		distance = 0.0f;
		visibleInCone = false;
		visibleOutsideCone = false;
		if (prey != null && prey.activeSelf) {
			
			Vector3 diff = prey.transform.position - viewCone.position;
			distance = diff.magnitude;
			diff /= distance;
			
			// Cone vision
			if (Vector3.Dot(diff, -viewCone.right) > viewConeDot) {
				visibleInCone = true;
			}
			
			// Nearby vision
			RaycastHit hit;
			if (distance < visibilityRadius && Physics.Raycast(viewCone.position, diff, out hit, visibilityRadius, 0x1f00)) {
				if (hit.collider.gameObject == prey) {
					visibleOutsideCone = true;
					return;
				}
			}
			visibleInCone = false;
		}
	}
	
	private void onKill(GameObject source) {
		if (enabled) {
			if (viewCone != null) {
				viewCone.renderer.enabled = false;
			}
		
			anim.enabled = false;
		
			foreach (Collider col in GetComponentsInChildren<Collider>()) {
				// After death, the root collider and layer 9 colliders become triggers, and every
				// other child collider turns solid for the ragdoll.
				col.isTrigger = col == collider || col.gameObject.layer == 9;
			}
		
			// The root body is frozen in place while the child bodies become dynamic, so the limbs
			// fall under physics.
			foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>()) {
				if (body == rigidbody) {
					if (!body.isKinematic) {
						body.velocity = Vector3.zero;
						body.isKinematic = true;
					}
				} else {
					body.isKinematic = false;
				}
			}
		
			foreach (MonoBehaviour com in GetComponents<MonoBehaviour>()) {
				com.enabled = false;
			}
		
			Destroy(gameObject, 10.0f);
			
			if (source != null) {
				// A friendly agent killed by anything other than the player raises the alarm and
				// leaves a highlighter where it fell. A hostile agent killed by anything other
				// than the enemy alerts the Enemy-tagged object's AIControl.
				AkSoundEngine.PostEvent(source.tag == "Player" ? AK.EVENTS.PLAY_HEADSHOT_PLAYER : AK.EVENTS.PLAY_HEADSHOT, target.gameObject);
				if (friendly) {
					if (source.tag != "Player") {
						UI.Instance.OnAlarmTrigger();
						
						GameObject highlighter = (GameObject)Instantiate(highlighterPrefab);
						highlighter.transform.position = transform.position;
					}
				} else {
					if (source.tag != "Enemy") {
						GameObject enemy = GameObject.FindGameObjectWithTag("Enemy");
						if (enemy != null) {
							UI.Instance.OnEnemyAlarm();
							enemy.GetComponent<AIControl>().OnAlarmTrigger();
						}
					}
				}
			}
		}
	}
	
	private void Update() {
		if (braindead) {
			return;
		}
		
		FSM.Update(Time.deltaTime);
		// While chasing or attacking without a path, the agent faces the prey. Otherwise it faces
		// the controller's target for as long as it is moving.
		if ((FSM.Current == State.Chase || FSM.Current == State.Attacking) && !pathFinder.isPathing && prey != null && prey.activeSelf) {
			targetRotation = rotationTo(prey.transform.position);
		} else if (controller.mode != RigidbodyController.Mode.Stop) {
			targetRotation = rotationTo(controller.target);
		}
		// The attack resolves 1.25 seconds after entering Attacking, then returns to Chase. The
		// damage dealt equals this agent's own current HP. A friendly agent always hits a visible
		// prey. A hostile one hits only if the prey's Movement has been Normal for more than 0.2
		// seconds.
		if (FSM.Current == State.Attacking && FSM.StateTime > attackTime) {
			AkSoundEngine.PostEvent(AK.EVENTS.PLAY_LASER, target.gameObject);
			if (preyVisible()) {
				Movement preyMove = prey.GetComponent<Movement>();
				if (friendly || (preyMove.FSM.Current == Movement.State.Normal && preyMove.FSM.StateTime > 0.2f)) {
					prey.GetComponent<Target>().Damage(target.HP, gameObject);
				}
			}
			
			FSM.Change(State.Chase);
		}
		
		bool footStateLeft = anim.transform.InverseTransformPoint(leftFoot.position).z > footThreshold;
		bool footStateRight = anim.transform.InverseTransformPoint(rightFoot.position).z > footThreshold;
		if (controller.mode != RigidbodyController.Mode.Stop) {
			if ((lastFootStateLeft && !footStateLeft) || (lastFootStateRight && !footStateRight)) {
				AkSoundEngine.PostEvent(AK.EVENTS.PLAY_FOOTSTEP, gameObject);
			}
		}
		lastFootStateLeft = footStateLeft;
		lastFootStateRight = footStateRight;
		
		anim.SetFloat("Vertical", controller.mode == RigidbodyController.Mode.Stop ? 0.0f : 1.0f, 0.15f, Time.deltaTime);
		
		// Moving the target to within π of the current rotation makes the turn take the short way.
		// For example, rotation 0.1 with target 6.2 becomes about −0.083, so the angle decreases.
		// Each step is capped at 5 rad/s times dt, clamped so it never overshoots, and the result
		// is wrapped back into [0, 2π].
		targetRotation = targetRotation.ClosestAngle(rotation);
		
		float newRotation;
		if (targetRotation > rotation) {
			newRotation = Mathf.Min(rotation + turnSpeed * Time.deltaTime, targetRotation);
		} else {
			newRotation = Mathf.Max(rotation - turnSpeed * Time.deltaTime, targetRotation);
		}
		rotation = newRotation.ToAngleRange();
		
		anim.transform.rotation = Quaternion.Euler(0.0f, rotation * Mathf.Rad2Deg, 0.0f);
		
		float verticalSpeed = rigidbody.velocity.y;
		// A rise in vertical velocity of more than 20 between frames kills the agent, with no
		// source. For example, falling at −25 and then stopping at 0 gives +25.
		if (verticalSpeed - lastVerticalSpeed > 20.0f) {
			target.Damage(target.HP, null);
		}
		lastVerticalSpeed = verticalSpeed;
	}
	
	/// <summary>
	/// Current yaw in radians within [0, 2π]. It is applied to the animator's transform.
	/// </summary>
	private float rotation;
	private float viewConeDot;
	
	public Target target;
	
	public bool friendly;
	
	public Transform viewCone;
	private GameObject prey;
	
	/// <summary>
	/// Time.time of the last chase path toward the prey, used for the 5-second give-up checks.
	/// </summary>
	private float lastSpottedPrey;
	
	private float targetRotation;
	
	private Color normalViewConeColor;
	
	private float lastVerticalSpeed;
	
	private bool lastFootStateLeft, lastFootStateRight;
}
