using UnityEngine;

/// <summary>
/// Laid by an awk's AlarmSpawner. Any other awk flying through it warns the alarm's owner.
/// </summary>
public class Alarm : MonoBehaviour {
	
	public GameObject parentAwk;
	
	public event System.Action OnTrigger;
	
	public void Trigger(GameObject source) {
		if (source != parentAwk && OnTrigger != null) {
			OnTrigger();
		}
	}
}
