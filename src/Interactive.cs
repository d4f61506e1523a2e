using UnityEngine;

/// <summary>
/// An object that does something when an awk lands on it: Movement hands the lander to Handler.
/// </summary>
public class Interactive : MonoBehaviour {
	
	public System.Action<GameObject> Handler;
	
	public void Interact(GameObject lander) {
		if (Handler != null) {
			Handler(lander);
		}
	}
}
