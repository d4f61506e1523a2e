/*
 * Handles collisions that Movement reports through OnHit, and destroys the object at once when its
 * Target dies. Hitting another Target that is moving or bouncing deflects both, each reflecting
 * its direction across the other's forward. Otherwise the other takes damage equal to this
 * object's HP, and this object deflects only if the other survives. Any Alarm that is hit is
 * triggered.
 */
using UnityEngine;

[RequireComponent(typeof(Target))]
public class CommonControl : MonoBehaviour {

	private Movement movement;
	private Target target;
	
	// Use this for initialization
	void Awake () {
		movement = GetComponent<Movement>();
		movement.OnHit += onHit;
		
		target = GetComponent<Target>();
		target.OnKill += onKill;
	}
	
	void onKill(GameObject source) {
		Destroy(gameObject);
	}
	
	void onHit(GameObject other) {
		Target t = other.GetComponent<Target>();
		if (t) {
			Movement m = other.GetComponent<Movement>();
			if (m && (m.FSM.Current == Movement.State.Moving || m.FSM.Current == Movement.State.Bouncing)) {
				movement.FindTarget(Vector3.Reflect(movement.direction, other.transform.forward), other.transform.forward, other);
				m.FindTarget(Vector3.Reflect(m.direction, transform.forward), transform.forward, gameObject);
			} else {
				t.Damage(target.HP, gameObject);
				if (t.HP > 0) {
					movement.FindTarget(Vector3.Reflect(movement.direction, other.transform.forward), other.transform.forward, other);
				}
			}
		}
		
		Alarm a = other.GetComponent<Alarm>();
		if (a) {
			a.Trigger(gameObject);
		}
	}
}
