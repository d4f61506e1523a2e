using UnityEngine;

/// <summary>
/// Lays an alarm where the body leaves from. A request taken at full charge empties the charge; the
/// alarm stands once the body has come to rest again, and the charge then refills over cooldown.
/// </summary>
[RequireComponent(typeof(Movement))]
public class AlarmSpawner : MonoBehaviour {
	
	public GameObject alarmPrefab;
	public float cooldown = 10.0f;
	
	public bool spawnIfPossible;
	public bool isSpawning;
	public float spawnCooldownCharge = 1.0f;
	
	public event System.Action<Alarm> OnSpawn;
	
	private Movement movement;
	private Vector3 spawnPoint;
	
	void Awake() {
		movement = GetComponent<Movement>();
	}
	
	void Update() {
		bool resting = movement.FSM.Current == Movement.State.Normal;
		// The point is kept from the body's last rest: the body may already have left this frame.
		if (resting && !isSpawning) {
			spawnPoint = transform.position;
		}
		if (spawnIfPossible && spawnCooldownCharge == 1.0f) {
			spawnIfPossible = false;
			spawnCooldownCharge = 0.0f;
			isSpawning = true;
		} else if (isSpawning) {
			if (resting) {
				spawn();
			}
		} else {
			spawnCooldownCharge = Mathf.Min(1.0f, spawnCooldownCharge + Time.deltaTime / cooldown);
		}
	}
	
	private void spawn() {
		GameObject go = (GameObject)Instantiate(alarmPrefab, spawnPoint, Quaternion.identity);
		Alarm alarm = go.GetComponent<Alarm>();
		alarm.parentAwk = gameObject;
		isSpawning = false;
		if (OnSpawn != null) {
			OnSpawn(alarm);
		}
	}
}
