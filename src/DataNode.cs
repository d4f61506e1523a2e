/*
 * A one-use pickup: interacting disables it, blackens it and restores one HP to the user's Target,
 * never beyond MaxHP.
 */
using UnityEngine;

[RequireComponent(typeof(Interactive))]
public class DataNode : MonoBehaviour {

	private Interactive interactive;

	// Use this for initialization
	void Awake () {
		interactive = GetComponent<Interactive>();
		interactive.Handler = handler;
	}
	
	private void handler(GameObject o) {
		Target t = o.GetComponentInChildren<Target>();
		interactive.enabled = false;
		renderer.material.color = Color.black;
		if (t.HP < t.MaxHP) {
			t.HP++;
		}
	}
}
