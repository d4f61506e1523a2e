/*
 * Sends the object toward a point through its RigidbodyController and, unless the controller is in
 * velocity mode, calls Repath every repathInterval seconds; the random start in Awake staggers
 * these calls across objects.
 */
using System;
using UnityEngine;

[RequireComponent (typeof(RigidbodyController))]
public class PathFinder : MonoBehaviour {
	
	protected const int obstacleMask = 0;
	
	public float repathInterval = 0.5f;
	public System.Action Repath;
	
	protected RigidbodyController controller;
	private float repathTimer;
	
	protected virtual void Awake() {
		controller = GetComponent<RigidbodyController>();
		repathTimer = UnityEngine.Random.Range(0f, repathInterval);
	}
	
	public void ScheduleImmediateRepath() {
		// Setting the timer past the interval makes the next Update invoke Repath.
		repathTimer = repathInterval + 1;
	}
	
	public virtual void Go(Vector3 pos) {
		controller.target = pos;
		controller.mode = RigidbodyController.Mode.Target;
	}
	
	protected virtual void Update() {
		if (controller.mode == RigidbodyController.Mode.Velocity)
			return;
		
		repathTimer += Time.deltaTime;
		if (repathTimer > repathInterval) {
			repathTimer = 0f;
			if (Repath != null)
				Repath.Invoke();
		}
	}	
}
