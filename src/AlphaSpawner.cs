/*
 * Turns an interactive station into a one-at-a-time Alpha spawner. Using it disables the station,
 * then spawns an agent at the spawn point, facing the point's forward, with up to 10 random-walk
 * tries. The agent's death re-enables the station and restores its colour.
 */
using UnityEngine;

[RequireComponent(typeof(Interactive))]
public class AlphaSpawner : MonoBehaviour {

	private Interactive interactive;

	private static Color normalColor = new Color(0.7f, 0.5f, 1.0f);
	
	private bool friendly;
	
	public GameObject alphaPrefab;
	public Transform spawnPoint;
	
	private GameObject alpha;

	void Awake () {
		interactive = GetComponent<Interactive>();
		interactive.Handler = handler;
		renderer.material.color = normalColor;
	}
	
	private void handler(GameObject o) {
		interactive.enabled = false;
		
		// A user without AIControl gets a friendly agent and a green station; any other user gets
		// a hostile one and red.
		friendly = o.GetComponent<AIControl>() == null;
		if (friendly) {
			renderer.material.color = Color.green;
		} else {
			renderer.material.color = Color.red;
		}
		
		alpha = (GameObject)Instantiate(alphaPrefab, spawnPoint.position, Quaternion.identity);
		alpha.GetComponentInChildren<Target>().OnKill += onAlphaKilled;
		Alpha alc = alpha.GetComponent<Alpha>();
		if (friendly) {
			alc.SetFriendly();
		}
		alc.Face(spawnPoint.forward, true);
		alc.RandomWalk(10);
	}
	
	private void onAlphaKilled(GameObject source) {
		interactive.enabled = true;
		renderer.material.color = normalColor;
	}
}
