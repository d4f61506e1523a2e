/*
 * Drives a rigidbody's horizontal velocity toward a target point, a set velocity, or a stop,
 * depending on mode. Each Update computes a velocity change that handleMovement applies only when
 * a cached downward raycast finds ground close below; on steep ground uphill motion is removed,
 * and when too high the body is snapped down. Target mode drops to Stop on arrival or lost
 * traction.
 */
using UnityEngine;

public class RigidbodyController : MonoBehaviour {
	
	private const int walkableMask = 256;
	private const float onGroundThreshold = 16f;
	private const float groundRaycastDistance = 40f;
	private const float raycastInterval = 0.1f;
	
	public enum Mode { Stop, Target, Velocity };
	
	public float maxSpeed = 2f;
	public float maxAcceleration = 0.5f;
	public float groundGlueDistance = 20f;
	public float minGroundDot = 0.5f;
	
	[HideInInspector]
	public Vector3 target;
	[HideInInspector]
	public Vector3 goalVelocity;
	
	private Vector3 lastAcceleration;
	
	private Mode _mode = Mode.Stop;
	[HideInInspector]
	public Mode mode { get { return _mode;
		}
		set {
			if (value != _mode) {
				// Zeroing lastRaycast forces a fresh ground raycast on the next handleMovement
				// after a mode change.
				lastRaycast = 0f;
				_mode = value;
			}
		}
	}
	
	private float lastRaycast;
	private float lastGroundHeight;
	private bool lastFoundGround;
	private Vector3 lastGroundNormal;
	
	private void Awake() {
		lastRaycast = Time.time + raycastInterval + Random.Range(0f, raycastInterval);
	}
	
	private Vector3 accelerationForTargetVelocity(Vector3 targetVelocity) {
		Vector3 acceleration = targetVelocity - rigidbody.velocity;
		// With defaults the per-axis clamp is 0.5 / 0.1 = 5; the result is smoothed, moving 90% of
		// the way toward the new value each call.
		float max = maxAcceleration / raycastInterval;
		acceleration.x = Mathf.Clamp(acceleration.x, -max, max);
		acceleration.z = Mathf.Clamp(acceleration.z, -max, max);
		acceleration.y = 0f;
		lastAcceleration += (acceleration - lastAcceleration) * 0.9f;
		
		
		return lastAcceleration;
	}
	
	public bool hasTraction {
		get;
		private set;
	}
	
	private void Update() {
		switch (mode) {
		case Mode.Target:
			Vector3 delta = target - transform.position;
			delta.y = 0;
			float dist = delta.magnitude;
			if (dist > 0)
				delta /= dist;
			
			// Within one unit of the target horizontally, the object stops instead of steering.
			if (dist > 1f)
				delta *= maxSpeed;
			else {
				mode = Mode.Stop;
				return;
			}
			
			hasTraction = handleMovement(accelerationForTargetVelocity(delta));
						
			if (!hasTraction)
				mode = Mode.Stop;
			break;
		case Mode.Velocity:
			Vector3 targetVelocity = goalVelocity;
			targetVelocity.y = 0;
			hasTraction = handleMovement(accelerationForTargetVelocity(targetVelocity));
			break;
		case Mode.Stop:
			Vector3 v = rigidbody.velocity;
			v.y = 0;
			// Adding -0.9 times the horizontal velocity removes 90% of it each frame.
			hasTraction = handleMovement(v * -0.9f);
			break;
		}
	}
	
	private bool handleMovement(Vector3 force) {
		if (Time.time - lastRaycast > raycastInterval) {
			lastRaycast = Time.time;
			RaycastHit info;
			bool hit = Physics.Raycast(transform.position, Vector3.down, out info, groundRaycastDistance, walkableMask);
			lastFoundGround = hit;
			if (hit) {
				lastGroundHeight = info.point.y;
				lastGroundNormal = info.normal;
			}
		}
		
		if (lastFoundGround) {
			bool hasTraction = false;
			// Gap between the collider's bottom and the cached ground height.
			float dist = transform.position.y - collider.bounds.size.y * 0.5f - lastGroundHeight;
			
			if (dist < onGroundThreshold) {
				Vector3 totalForce = rigidbody.velocity + force;
				
				// Slow down up hills
				if (lastGroundNormal.y < minGroundDot) {
					// norm is the slope's horizontal normal, pointing downhill; clamping its dot
					// at zero keeps sideways and downhill motion and drops the uphill part.
					Vector3 norm = lastGroundNormal;
					norm.y = 0;
					norm.Normalize();
					
					Vector3 side = Vector3.Cross(norm, Vector3.up);
					
					Vector3 tangentForce = totalForce;
					tangentForce.y = 0;
					
					float normalDot = Vector3.Dot(tangentForce, norm);
					float sideDot = Vector3.Dot(tangentForce, side);
					
					Vector3 adjustedForce = side * sideDot + norm * Mathf.Max(0f, normalDot);
					totalForce.x = adjustedForce.x;
					totalForce.z = adjustedForce.z;
				}
				
				rigidbody.velocity = totalForce;
				hasTraction = true;
			} else if (dist > groundGlueDistance) {
				Vector3 v = rigidbody.velocity;
				v.y = Mathf.Min(v.y, 0f);
				rigidbody.velocity = v;
				
				v = transform.position;
				v.y = lastGroundHeight + groundGlueDistance + collider.bounds.size.y * 0.5f;
				transform.position = v;
			}
			
			return hasTraction;
		}
		
		return false;
	}
	
}
