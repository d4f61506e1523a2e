using UnityEngine;

/// <summary>
/// The enemy awk. After a short rest it flies at the player when it sees him or an alarm has told
/// it of him, else in a random direction that it can go; now and then it lays an alarm as it leaves.
/// </summary>
public class AIControl : MonoBehaviour {
	private const int visionMask = 0xf00; // layers 8 to 11
	private const float visionRange = 500.0f;
	
	public float restTime = 1.5f;
	public float alarmChance = 0.25f;
	
	private GameObject player;
	private Movement movement;
	private AlarmSpawner alarmSpawner;
	private bool alerted;
	
	void Awake() {
		player = GameObject.FindGameObjectWithTag("Player");
		movement = GetComponent<Movement>();
		alarmSpawner = GetComponent<AlarmSpawner>();
		alarmSpawner.OnSpawn += onSpawn;
	}
	
	private void onSpawn(Alarm alarm) {
		alarm.OnTrigger += OnAlarmTrigger;
	}
	
	public void OnAlarmTrigger() {
		alerted = true;
	}
	
	void Update() {
		if (movement.FSM.Current != Movement.State.Normal || movement.FSM.StateTime < restTime) {
			return;
		}
		Vector3 dir;
		RaycastHit hit;
		if (player != null && (alerted || seesPlayer())) {
			dir = Vector3.Normalize(player.transform.position - transform.position);
			alerted = false;
		} else {
			dir = Vector3.Normalize(new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)));
			// Never into the surface it rests on.
			if (Vector3.Dot(dir, transform.forward) < 0) {
				dir = -dir;
			}
			if (!movement.CanGo(dir, out hit)) {
				return;
			}
		}
		alarmSpawner.spawnIfPossible = alarmSpawner.spawnCooldownCharge == 1.0f && Random.Range(0.0f, 1.0f) < alarmChance;
		movement.Go(dir);
	}
	
	private bool seesPlayer() {
		RaycastHit hit;
		return Physics.Raycast(transform.position, player.transform.position - transform.position, out hit, visionRange, visionMask)
			&& hit.collider.gameObject == player;
	}
}
