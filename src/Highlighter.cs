/*
 * A marker that faces the main camera and grows with distance at 0.04 units of scale per unit; at
 * 50 units away the scale is 2. It waits 5 seconds, blinks 25 times at 0.1 seconds per blink, and
 * then destroys itself about 7.5 seconds after Awake. Live instances are kept in All.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Highlighter : MonoBehaviour {

	public static List<Highlighter> All = new List<Highlighter>();
	
	void Awake() {
		StartCoroutine(blinkCoroutine());
		All.Add(this);
	}
	
	private void OnDestroy() {
		All.Remove(this);
	}
	
	private IEnumerator blinkCoroutine() {
		yield return new WaitForSeconds(5.0f);
		for (int i = 0; i < 25; ++i) {
			renderer.enabled = false;
			yield return new WaitForSeconds(0.05f);
			renderer.enabled = true;
			yield return new WaitForSeconds(0.05f);
		}
		Destroy(gameObject);
	}
	
	void LateUpdate() {
		Camera camera = Camera.main;
		if (camera != null) {
			Vector3 diff = camera.transform.position - transform.position;
			transform.rotation = Quaternion.LookRotation(diff);
			float scale = diff.magnitude * 0.04f;
			transform.localScale = new Vector3(scale, scale, scale);
		}
	}
}
