/*
 * Turns player and enemy state into a Unity HUD of flashing renderers, sound-engine events and
 * screen-noise bursts. Awake subscribes to the player's Movement, Target and AlarmSpawner events,
 * and those handlers start short flashes or set the damage timer. Each frame while the console is
 * closed, Update reads the player and the "Enemy"-tagged object to drive the reticle, compass, a
 * shared danger level, hit-point pips, lock warning, damage blink, highlighter arrows and alarm
 * bar. Pause swaps between the main and console cameras, sets the time scale and opens or closes
 * the InGameConsole. Start calls Pause, so play begins paused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UI : MonoBehaviour {

	public MeshRenderer reticle;
	public MeshRenderer alarmReticle;
	public MeshRenderer gameOverText;
	public Transform hp;
	public TextMesh enemyHp;
	public TextMesh dataNodeCounter;
	public MeshRenderer targetHit;
	public PlayerControl control;
	public GameObject arrowPrefab;
	public Camera consoleCamera;
	public MeshRenderer alarmText;
	public MeshRenderer alarmReady;
	public MeshRenderer enemyDetected;
	public MeshRenderer enemyAlarm;
	public MeshRenderer dataNodeCollected;
	public MeshRenderer sentinelSpawned;
	public Transform alarmBar;
	public MeshRenderer compassInner;
	public MeshRenderer compassOuter;
	public NoiseEffect noise;
	public MeshRenderer enemyLock;
	public MeshRenderer damage;

	private Movement movement;
	private Target target;
	private AlarmSpawner alarmSpawner;

	private List<Transform> arrows = new List<Transform>();
	public TextMesh console;
	private GameObject enemy;

	/// <summary>
	/// Starts at 1 so the alarm-ready flash fires only after the charge has dropped below 1 and
	/// come back to 1.
	/// </summary>
	private float lastAlarmCharge = 1;
	private float damageTimer;
	private float normalNoiseMin;
	private float normalNoiseMax;
	private float normalNoiseSize;

	/// <summary>
	/// Half-period of every blink: flashCoroutine holds each on and off phase this long, and
	/// Update's lock and damage blinks toggle every 0.05 s.
	/// </summary>
	private const float damageFlashTime = .05f;
	private const float damageTime = 3f;
	/// <summary>
	/// Noise stays boosted while the damage timer is above damageTime - noiseTime, which is 2 s, so
	/// for the first second after a hit.
	/// </summary>
	private const float noiseTime = 1f;

	// Compass
	private static Color normalCompassColor = new Color(0, 0.62f, 1, 0.25f);
	/// <summary>
	/// Swaps the red and blue channels of the normal colour and makes it opaque, giving (1, 0.62,
	/// 0, 1).
	/// </summary>
	private static Color alertCompassColor = new Color(normalCompassColor.b, normalCompassColor.g, normalCompassColor.r, 1); // "light blue"
	private static Color dangerCompassColor = Color.red;
	
	private const float dangerRampUpTime = 2f;
	private const float dangerLingerTime = 3f; // Stay angry (or fearful) for a while, even if the enemy goes off-screen
	private const float dangerRampDownTime = 4f;
	/// <summary>
	/// Starting far in the past means the linger window is already over, so a danger value still
	/// held in the static field starts ramping down at once.
	/// </summary>
	private float lastDangerTime = -6f;
	private static float danger;

	private InGameConsole consoleController;
	private int dataNodeCount;
	private int dataNodeObjective;
	
	/// <summary>
	/// Static, so only the first UI instance posts the music event.
	/// </summary>
	private static bool musicPlayed;

	public static UI Instance;
	void Awake() {
		AkSoundEngine.PostEvent(AK.EVENTS.STOP_ALL, null);
		if (!musicPlayed) {
			AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MUSIC_01, AkInitializer.ms_Instance.gameObject);
			musicPlayed = true;
		}
		Instance = this;
		target = control.player.GetComponent<Target>();
		movement = control.player.GetComponent<Movement>();
		alarmSpawner = control.player.GetComponent<AlarmSpawner>();
		alarmSpawner.OnSpawn += onAlarmSpawn;
		movement.OnHit += onHit;
		movement.OnInteract += onInteract;
		target.OnKill += onKill;
		target.OnDamage += onDamage;

		showRenderers(gameOverText, false);
		enemy = GameObject.FindGameObjectWithTag("Enemy");

		// The baseline noise values are captured here so onDamage can scale them and Update can
		// restore them.
		normalNoiseMin = noise.grainIntensityMin;
		normalNoiseMax = noise.grainIntensityMax;
		normalNoiseSize = noise.grainSize;

		showRenderers(alarmText, alarmSpawner.enabled);
		alarmReticle.material.color = Color.yellow;
		showRenderers(alarmReticle, false);
		enemyDetected.enabled = false;
		enemyAlarm.enabled = false;
		alarmReady.enabled = false;
		dataNodeCollected.enabled = false;
		sentinelSpawned.enabled = false;
		
		dataNodeCollected.enabled = false;
		targetHit.enabled = false;
		consoleController = GetComponent<InGameConsole>();
	}

	void Start() {
		Pause(true);
	}

	void onInteract(GameObject o) {
		if (o.GetComponent<DataNode>() != null) {
			dataNodeCount++;
			updateDataNodeCounter();
			StartCoroutine(flashCoroutine(dataNodeCollected, 6, AK.EVENTS.PLAY_BEEP_GOOD));
		}
		if (o.GetComponent<AlphaSpawner>() != null) {
			StartCoroutine(flashCoroutine(sentinelSpawned, 6, AK.EVENTS.PLAY_BEEP_GOOD));
		}
	}
	
	void onHit(GameObject o) {
		var a = o.GetComponent<Alarm>();
		if (a != null) {
			// Alarms the player placed are excluded, so only an alarm with a different parent
			// triggers the enemy-alarm flash.
			if (a.parentAwk != control.player)
				OnEnemyAlarm();
		}
		if (o.GetComponent<Target>() != null) {
			StartCoroutine(flashCoroutine(targetHit, 6, AK.EVENTS.PLAY_BEEP_GOOD));
		}
	}
	
	public void OnEnemyAlarm () {
		StartCoroutine(flashCoroutine(enemyAlarm, 6, AK.EVENTS.PLAY_BEEP_BAD));
	}

	void onAlarmSpawn(Alarm alarm) {
		// Every spawned alarm is hooked up here, so triggering it later flashes enemyDetected.
		// Event 0 makes the reticle flash silent.
		alarm.OnTrigger += OnAlarmTrigger;
		AkSoundEngine.PostEvent(AK.EVENTS.PLAY_ALARM_SET, gameObject);
		StartCoroutine(flashCoroutine(alarmReticle, 4, 0));
	}

	public void OnAlarmTrigger() {
		StartCoroutine(flashCoroutine(enemyDetected, 6, AK.EVENTS.PLAY_BEEP_BAD));
	}

	void OnDestroy() {
		Instance = null;
	}
	
	public void DataNodeObjective (int count) {
		dataNodeObjective = count;
		// An objective of zero hides the counter.
		this.dataNodeCounter.renderer.enabled = (count > 0);
		updateDataNodeCounter();
	}
	
	private void updateDataNodeCounter () {
		// For example, two nodes collected out of five gives "[2/5]".
		dataNodeCounter.text = string.Format("[{0}/{1}]", dataNodeCount, dataNodeObjective);
	}
	
	public void Mission(string[] mission) {
		if (mission == null) {
			// A null array becomes empty, so the console never receives null.
			mission = new string[0];
		}
		consoleController.mission = mission;
	}
	
	public void Mail(string[] mails) {
		if (mails == null) {
			mails = new string[0];
		}
		consoleController.mail = mails;
	}

	void onDamage(GameObject source) {
		AkSoundEngine.PostEvent(AK.EVENTS.PLAY_HURT, control.player);
		damageTimer = damageTime;
		// A hit multiplies grain intensity by 5 and grain size by 2, and Update restores the
		// baseline after noiseTime.
		noise.grainIntensityMin = normalNoiseMin * 5;
		noise.grainIntensityMax = normalNoiseMax * 5;
		noise.grainSize = normalNoiseSize * 2;
	}

	void onKill(GameObject source) {
		// After unsubscribing and nulling the player references, disabling the component stops
		// Update, which dereferences movement and target.
		target.OnKill -= onKill;
		target.OnDamage -= onDamage;
		target = null;
		movement = null;
		showRenderers(gameOverText, true);
		enabled = false;
	}

	public void Pause(bool p, string nextLevel = null) {
		Camera cam = transform.root.GetComponent<Camera>();
		cam.enabled = !p;
		consoleCamera.enabled = p;
		// Sound pause and resume are posted only when the console actually changes state, but the
		// time scale and renderers are set on every call.
		if (!consoleController.open && p) {
			AkSoundEngine.PostEvent(AK.EVENTS.PAUSE, null);
			consoleController.Open(nextLevel);
		} else if (consoleController.open && !p) {
			consoleController.Close();
			AkSoundEngine.PostEvent(AK.EVENTS.RESUME, null);
			AkSoundEngine.PostEvent(AK.EVENTS.PLAY_START_SESSION, this.gameObject);
		}
		Time.timeScale = p ? 0 : 1;
		showRenderers(console.renderer, p);
		noise.enabled = !p;
	}

	void Update() {
		if (consoleController.open) {
			// While the console is open, Escape resumes play only in debug builds or when the
			// console's firstTimeEnabled flag is false.
			if (!consoleController.firstTimeEnabled || Debug.isDebugBuild) {
				if (Input.GetKeyDown(KeyCode.Escape)) {
					Pause(false);
				}
			}
		} else {
			if (Time.timeScale != 0 && Input.GetKeyDown(KeyCode.Escape)) {
				Pause(true);
				return;
			}
			RaycastHit hit;
			// The reticle turns red when CanGo fails, blue when the hit object is on layer 10, and
			// white otherwise.
			bool moveOK = movement.CanGo(transform.forward, out hit);
			if (moveOK) {
				reticle.material.color = hit.collider.gameObject.layer == 10 ? Color.blue : Color.white;

			} else {
				reticle.material.color = Color.red;
			}
			compassInner.transform.localRotation = Quaternion.Euler(0, 0, control.angles.y);
			compassOuter.transform.localRotation = Quaternion.Euler(0, 0, control.angles.x);

			bool enemyInView = false;
			bool enemyVisible = false;
			// Within 150 units the enemy counts as visible even behind cover. It is in view only
			// when the masked raycast's first hit is the enemy itself.
			if (enemy != null && enemy.activeSelf) {
				var dir = enemy.transform.position - movement.transform.position;
				var dist = dir.magnitude;
				if (dist < 150) {
					enemyVisible = true;
					if (Physics.Raycast(movement.transform.position, dir, out hit, 150, 3840)) {
						enemyInView = hit.collider.gameObject == enemy;
					}
				}
			}
			if (enemyInView) {
				compassInner.sharedMaterial.color = dangerCompassColor;
			} else if (enemyVisible) {
				compassInner.sharedMaterial.color = alertCompassColor;
			} else {
				compassInner.sharedMaterial.color = normalCompassColor; 
			}

			if (enemyVisible) {
				lastDangerTime = Time.realtimeSinceStartup;
				// Danger rises by unscaled delta over 2 s, so it reaches 0.5 after 1 s in range.
				// Once out of range it holds for 3 s, then falls to 0 over 4 s.
				danger = Mathf.Min(1, danger + Time.unscaledDeltaTime / dangerRampUpTime);
			} else {
				if (Time.realtimeSinceStartup - lastDangerTime > dangerLingerTime) {
					danger = Mathf.Max(0, danger - Time.unscaledDeltaTime / dangerRampDownTime);
				}
			}
			AkSoundEngine.SetRTPCValue(AK.GAME_PARAMETERS.DANGER, danger);

			for (int i = 0; i < 4; i++) {
				// There are four pips, and pips below HP are shown, so HP 2 lights the first two.
				hp.GetChild(i).renderer.enabled = (i < target.HP);
			}
			enemyHp.renderer.enabled = enemyVisible;
			int enemyHitPoints = 0;
			if (enemyVisible) {
				enemyHitPoints = enemy.GetComponent<Target>().HP;
			}
			for (int i = 0; i < 4; i++) {
				enemyHp.transform.GetChild(i).renderer.enabled = enemyVisible && (i < enemyHitPoints);
			}

			bool showEnemyLock = false;
			if (enemyInView) {
				var e = enemy.GetComponent<Movement>();
				showEnemyLock = e.FSM.Current == Movement.State.Moving;
				// The lock shows when the in-view enemy is moving and its direction points at the
				// player within a dot product of 0.95. Otherwise any enabled, unfriendly Alpha in
				// the Attacking state shows it.
				showEnemyLock &= Vector3.Dot(Vector3.Normalize(control.player.transform.position - enemy.transform.position), e.direction) > 0.95f;
			}
			if (!showEnemyLock) {
				foreach (Alpha a in Alpha.All) {
					if (a.enabled) {
						if (!a.friendly) {
							if (a.FSM.Current == Alpha.State.Attacking) {
								showEnemyLock = true;
								break;
							}
						}
					}
				}
			}
			// The parity of Time.time / 0.05 blinks the lock. The lock sound is posted on each
			// off-to-on edge, so it repeats every 0.1 s while the lock is shown.
			bool show = showEnemyLock && ((int)(Time.time / damageFlashTime)) % 2 == 0;
			if (show && !enemyLock.enabled) {
				AkSoundEngine.PostEvent(AK.EVENTS.PLAY_LOCK, gameObject);
			}
			enemyLock.enabled = show;

			if (damageTimer > 0) {
				// The timer counts down from 3 s on scaled delta. The noise resets once it falls
				// below 2 s, and the damage sprite blinks until the timer reaches 0.
				damageTimer -= Time.deltaTime;
				if (damageTimer < damageTime - noiseTime) {
					noise.grainIntensityMin = normalNoiseMin;
					noise.grainIntensityMax = normalNoiseMax;
					noise.grainSize = normalNoiseSize;
				}
				show = ((int)(damageTimer / damageFlashTime)) % 2 == 0;
				if (show && !damage.enabled) {
					AkSoundEngine.PostEvent(AK.EVENTS.PLAY_BEEP_BAD, gameObject);
				}
				showRenderers(damage, show);
			} else {
				showRenderers(damage, false);
			}

			// Keeps one arrow per Highlighter, instantiating missing ones as children and
			// destroying surplus ones from the end of the list.
			while (arrows.Count < Highlighter.All.Count) {
				GameObject go = (GameObject)Instantiate(arrowPrefab);
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				arrows.Add(go.transform);
			}
			while (arrows.Count > Highlighter.All.Count) {
				Destroy(arrows[arrows.Count - 1].gameObject);
				arrows.RemoveAt(arrows.Count - 1);
			}
			int idx = 0;
			foreach (Highlighter h in Highlighter.All) {
				Transform arrow = arrows[idx];
				Vector3 dir = h.transform.position - Camera.main.transform.position;
				dir = Vector3.Normalize(dir);
				dir = Camera.main.transform.InverseTransformDirection(dir);
				// Converts the direction into camera space and measures its angle in the x-z
				// plane, minus 90°. A target straight ahead (0,0,1) gives atan2(1,0) - π/2 = 0, so
				// the arrow gets no rotation.
				arrow.localRotation = Quaternion.Euler(0, 0, (Mathf.Atan2(dir.z, dir.x) - Mathf.PI / 2) * Mathf.Rad2Deg);
				arrow.renderer.enabled = h.renderer.enabled;
				idx++;
			}

			if (alarmSpawner.enabled) {
				var charge = alarmSpawner.spawnCooldownCharge;
				// The bar's x-scale equals the charge, and the text stays yellow until the charge
				// reaches 1.
				alarmBar.localScale = new Vector3(charge, 1, 1);
				alarmText.GetComponent<TextMesh>().color = (charge < 1) ? Color.yellow : Color.white;
				// A charge of 0 shows the alarm reticle, beeping only on the frame it becomes
				// visible.
				if (charge == 0) {
					if (!alarmReticle.enabled) {
						AkSoundEngine.PostEvent(AK.EVENTS.PLAY_BEEP_GOOD, gameObject);
					}
					showRenderers(alarmReticle, true);
				}
				if (charge == 1 && lastAlarmCharge < 1) {
					StartCoroutine(flashCoroutine(alarmReady, 3, AK.EVENTS.PLAY_BEEP_GOOD));
				}
				lastAlarmCharge = charge;
			}
		}
	}

	/// <summary>
	/// Runs count on/off cycles of 0.1 s each, so a count of 6 lasts 0.6 s. WaitForSeconds uses
	/// scaled time, so flashes freeze while paused. An event of 0 posts no sound.
	/// </summary>
	IEnumerator flashCoroutine(MeshRenderer r, int count, uint e) {
		for (int i = 0; i < count; i++) {
			showRenderers(r, true);
			if (e != 0) {
				AkSoundEngine.PostEvent(e, gameObject);
			}
			yield return new WaitForSeconds(damageFlashTime);
			showRenderers(r, false);
			yield return new WaitForSeconds(damageFlashTime);
		}
	}

	void showRenderers(Renderer r, bool show) {
		// Only the root renderer's enabled state is compared. If it already matches, its child
		// renderers are left as they are.
		if (r.enabled != show) {
			foreach (Renderer rr in r.GetComponentsInChildren<Renderer>()) {
				rr.enabled = show;
			}
		}
	}
	
}
