using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The awk's flight: straight from surface to surface at a steady speed, sweeping each step for
/// targets and alarms, and resting on the surface it reaches, facing away from it.
/// </summary>
public class Movement : MonoBehaviour {
	private const int surfaceMask = 0x500; // layers 8 and 10: level surfaces and interactive objects
	private const int hitMask = 0x2a00; // layers 9, 11 and 13: hit boxes, awks and alarms
	private const float range = 500.0f;
	private const float restDistance = 1.0f;
	
	public float speed = 100.0f;
	
	public enum State {
		Normal,
		Moving,
		Bouncing,
	};
	public StateMachine<State> FSM = new StateMachine<State>();
	
	public Vector3 direction;
	
	public event Target.TargetEvent OnHit;
	public event Target.TargetEvent OnInteract;
	public System.Action<Vector3> OnRotate;
	
	private Vector3 destination;
	private Vector3 destinationNormal;
	private GameObject surface;
	private int flight;
	private List<GameObject> hits = new List<GameObject>();
	
	public bool CanGo(Vector3 dir, out RaycastHit hit) {
		return Physics.Raycast(transform.position, dir, out hit, range, surfaceMask);
	}
	
	public void Go(Vector3 dir) {
		if (FSM.Current == State.Normal) {
			fly(dir, State.Moving, null);
		}
	}
	
	/// <summary>
	/// A bounce: flies along dir to the next surface, leaving ignore out of the sweep. With no
	/// surface along dir the body comes to rest where it is.
	/// </summary>
	public void FindTarget(Vector3 dir, Vector3 normal, GameObject ignore) {
		if (!fly(dir, State.Bouncing, ignore)) {
			FSM.Change(State.Normal);
		}
	}
	
	private bool fly(Vector3 dir, State state, GameObject ignore) {
		RaycastHit hit;
		if (!CanGo(dir, out hit)) {
			return false;
		}
		flight++;
		hits.Clear();
		hits.Add(ignore);
		direction = Vector3.Normalize(dir);
		destination = hit.point + hit.normal * restDistance;
		destinationNormal = hit.normal;
		surface = hit.collider.gameObject;
		FSM.Change(state);
		return true;
	}
	
	void Update() {
		FSM.Update(Time.deltaTime);
		if (FSM.Current == State.Normal) {
			return;
		}
		Vector3 from = transform.position;
		float remaining = (destination - from).magnitude;
		float step = Mathf.Min(speed * Time.deltaTime, remaining);
		int thisFlight = flight;
		RaycastHit hit;
		// Each object met in this step is hit once per flight; a handler that turns the flight ends
		// the step.
		while (Physics.Raycast(from, direction, out hit, step - (from - transform.position).magnitude, hitMask)) {
			GameObject o = hit.collider.gameObject;
			from = hit.point + direction * 0.01f;
			if (!hits.Contains(o)) {
				hits.Add(o);
				if (OnHit != null) {
					OnHit(o);
				}
				if (flight != thisFlight || FSM.Current == State.Normal) {
					return;
				}
			}
		}
		if (step < remaining) {
			transform.position += direction * step;
		} else {
			land();
		}
	}
	
	private void land() {
		transform.position = destination;
		transform.rotation = Quaternion.LookRotation(destinationNormal);
		FSM.Change(State.Normal);
		if (OnRotate != null) {
			OnRotate(destinationNormal);
		}
		Interactive interactive = surface ? surface.GetComponent<Interactive>() : null;
		if (interactive && interactive.enabled) {
			interactive.Interact(gameObject);
			if (OnInteract != null) {
				OnInteract(surface);
			}
		}
	}
}
