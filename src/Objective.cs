/*
 * Counts the player's interactions with data nodes and an enemy kill, and once both goals are met
 * asks the UI to pause with the next level's name. Awake hooks both events and pushes the goal
 * texts to the UI.
 */
using UnityEngine;

public class Objective : MonoBehaviour {
	
	public string[] mission;
	public string[] mail;
	public int dataNodes;
	public bool killEnemy;
	public string nextLevel;
	private GameObject player;
	
	private bool enemyKilled;
	private int collectedDataNodes;
	
	private void Awake() {
		player = GameObject.FindGameObjectWithTag("Player");
		player.GetComponent<Movement>().OnInteract += onInteract;
		
		GameObject enemy = GameObject.FindGameObjectWithTag("Enemy");
		
		// Only the first object tagged Enemy is watched; with none, no kill is ever recorded.
		if (enemy != null)
			enemy.GetComponent<Target>().OnKill += onEnemyKilled;
		
		UI.Instance.DataNodeObjective(dataNodes);
		UI.Instance.Mission(mission);
		UI.Instance.Mail(mail);
	}
	
	private void onEnemyKilled(GameObject source) {
		enemyKilled = true;
		checkAccomplished();
	}
	
	private void onInteract(GameObject target) {
		if (target.GetComponent<DataNode>() != null)
			collectedDataNodes++;
		checkAccomplished();
	}
	
	private void checkAccomplished() {
		if (collectedDataNodes >= dataNodes && (!killEnemy || enemyKilled))
			UI.Instance.Pause(true, nextLevel);
	}
}
