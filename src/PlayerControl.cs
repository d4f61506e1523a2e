/*
 * Turns mouse input into camera rotation and the player's facing, issues move orders to Movement,
 * and shakes the camera after damage. Death clears the references, freezes time and reloads the
 * level after three real seconds. Sensitivity is stored in PlayerPrefs and cached in a static
 * field.
 */
using System.Collections;
using UnityEngine;

public class PlayerControl : MonoBehaviour {
	
	private const float shakeTime = 0.5f;
	private const float shakeAmplitude = 40;
	private const float shakeOctave = 10;
	
	public Vector2 angles;
	private static Vector2 sensitivity;
	private Vector2 lastMouse;
	
	private Movement movement;
	private AlarmSpawner alarmSpawner;
	private Target target;
	
	public GameObject player;
	private float shakeAmount;
	private bool lastPrimary = false;
	private bool lastAlternate = false;
	
	private void Awake() {
		Screen.lockCursor = true;
		
		movement = player.GetComponent<Movement>();
		target = player.GetComponent<Target>();
		alarmSpawner = player.GetComponent<AlarmSpawner>();
		
		movement.OnRotate = onRotate;
		target.OnKill += onKill;
		target.OnDamage += onDamage;
		
		onRotate(transform.forward);
	}
	
	private void onDamage(GameObject source) {	
		if (target.HP > 0)
			shakeAmount = 1f;
	}
	
	private void onKill(GameObject source) {
		InGameConsole.PlayerDeaths++;
		player = null;
		target = null;
		movement = null;
		Time.timeScale = 0f;
		StartCoroutine(reloadCoroutine());
	}
			
	private IEnumerator reloadCoroutine() {
		float start = Time.realtimeSinceStartup;
		// Real time is used because timeScale is zero, so Time.time would not advance.
		while (Time.realtimeSinceStartup < start + 3f)
			yield return null;
		
		Time.timeScale = 1f;
		Application.LoadLevel(Application.loadedLevel);
	}
	
	private void Start() {
		refreshSensitivity();
	}
	
	public static void SetSensitivity(int s) {
		PlayerPrefs.SetInt("sensitivity", s);
		PlayerPrefs.Save();
		refreshSensitivity();
	}
	
	public static void SetInverted(bool inverted) {
		PlayerPrefs.SetInt("invert", inverted ? 1 : 0);
		PlayerPrefs.Save();
		refreshSensitivity();
	}
	
	public static int GetSensitivity() {
		return PlayerPrefs.GetInt("sensitivity", 5);
	}
	
	public static bool GetInverted() {
		return PlayerPrefs.GetInt("invert", 0) != 0;
	}
	
	private static void refreshSensitivity() {
		// With the default 5 the multiplier is 2; y is positive only when invert is stored as 1,
		// otherwise negative.
		float mul = PlayerPrefs.GetInt("sensitivity", 5) * 0.4f;
		int inverted = PlayerPrefs.GetInt("invert", 0);
		
		PlayerControl.sensitivity = new Vector2(mul, mul * (inverted == 1 ? 1 : -1));
	}
	
	private void onRotate(Vector3 dir) {
		// Yaw comes from atan2 of x and z, pitch from asin of y, negated because a positive Euler
		// x tilts down; forward (0,0,1) gives (0,0).
		angles = new Vector2(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, Mathf.Asin(dir.y) * -Mathf.Rad2Deg);
	}
	
	private void Update() {
		Vector3 shakeEuler = Vector3.zero;
		if (shakeAmount > 0f) {
			// Shake falls linearly from 1 to 0 over shakeTime, so a hit shakes for half a second.
			shakeAmount = Mathf.Max(0f, shakeAmount - Time.deltaTime / shakeTime);
			float t = Time.time * shakeOctave;
			// Offset Perlin samples give each axis its own wobble; at full amount each lies
			// roughly within plus or minus 20 degrees.
			shakeEuler = new Vector3(Mathf.PerlinNoise(t, t) - 0.5f, Mathf.PerlinNoise(t + 64f, t + 64f) - 0.5f, Mathf.PerlinNoise(t + 128f, t + 128f) - 0.5f)
				* shakeAmount * shakeAmplitude;
		}
		
		if (!Screen.lockCursor && Input.GetMouseButtonDown(0)) {
			// Marking primary as already held stops the click that recaptures the cursor from also
			// issuing a move.
			lastPrimary = true;
			Screen.lockCursor = true;
			Screen.showCursor = false;
		}
	
		if (player != null && Screen.lockCursor && Time.timeScale > 0 && movement.FSM.Current == Movement.State.Normal) {
			
			angles.x += Input.GetAxis("Mouse X") * sensitivity.x;
			angles.y = Mathf.Clamp(angles.y + Input.GetAxis("Mouse Y") * sensitivity.y, -89f, 89f);
			
			Quaternion rot = Quaternion.Euler(angles.y, angles.x, 0f);
			Vector3 dir = rot * Vector3.forward;
			
			// A negative dot means looking behind the player's facing; that component is removed
			// and angles rebuilt from the result.
			float behind = Vector3.Dot(dir, player.transform.forward);
			if (behind < 0)  {
				dir = Vector3.Normalize(dir - behind * player.transform.forward);
				angles = new Vector2(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, Mathf.Asin(dir.y) * -Mathf.Rad2Deg);
				rot = Quaternion.Euler(angles.y, angles.x, 0f);
			}
			
			if (shakeAmount > 0f)
				rot *= Quaternion.Euler(shakeEuler);
			
			transform.rotation = rot;
			movement.direction = dir;
			
			bool isPrimary = Input.GetAxis("Primary") > 0f;
			bool isAlternate = Input.GetAxis("Alternate") > 0f;
			
			// An alarm move fires on release of Alternate, only when the spawner is enabled and
			// either spawning or fully recharged.
			bool spawnAlarm = !isAlternate && lastAlternate && alarmSpawner.enabled && (alarmSpawner.isSpawning || alarmSpawner.spawnCooldownCharge == 1f);
			alarmSpawner.spawnIfPossible = spawnAlarm;
			if (spawnAlarm || (isPrimary && !lastPrimary))
				movement.Go(dir);
				
			lastPrimary = isPrimary;
			lastAlternate = isAlternate;
		} else {
			// Apply camera shake if level complete or game over
			transform.rotation = Quaternion.Euler(angles.y + shakeEuler.x, angles.x + shakeEuler.y, shakeEuler.z);
		}
	}
	
}
