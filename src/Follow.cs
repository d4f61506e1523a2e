/*
 * Copies the target's position every LateUpdate. Once the target is inactive, it is dropped for
 * good.
 */
using UnityEngine;

public class Follow : MonoBehaviour {
	
	public Transform target;
	
	void LateUpdate() {
		if (target != null) {
			if (target.gameObject.activeSelf) {
				transform.position = target.position;
			} else {
				target = null;
			}
		}
	}
}
