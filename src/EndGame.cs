/*
 * Tracks the final choice of the level. Awake resets the static state to Choice. Killing the
 * employer or the enemy records which one died and loads nextLevel; being static, the state
 * outlives the scene load so the next level can read it.
 */
using UnityEngine;

public class EndGame : MonoBehaviour {

	public enum State {
		None,
		Choice,
		KilledEmployer,
		KilledEnemy,
	};
	
	public static State CurrentState;
	
	public string nextLevel;
	
	public Target employer;
	public Target enemy;

	// Use this for initialization
	void Awake () {
		CurrentState = State.Choice;
		employer.OnKill += onEmployerKilled;
		enemy.OnKill += onEnemyKilled;
	}
	
	private void onEmployerKilled(GameObject source) {
		CurrentState = State.KilledEmployer;
		Application.LoadLevel(nextLevel);
	}
	
	private void onEnemyKilled(GameObject source) {
		CurrentState = State.KilledEnemy;
		Application.LoadLevel(nextLevel);
	}
}
