// The host's part of the scenes, in code: the two demo levels with their objects, layers and
// inspector fields, and the prefabs they use. Art is blank placeholders: plain boxes and renderers.
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds each level in a set order: objects that others look up are woken first, and fields are
/// filled in between make and wake.
/// </summary>
public static class Levels {
	/// <summary>
	/// Layer numbers match the masks used elsewhere. Movement lands on 8 and 10 (0x500 = 0x100 +
	/// 0x400) and sweeps 9, 11 and 13 (0x2a00), so a robot body on 12 is flown through while its
	/// head on 9 is struck.
	/// </summary>
	private const int surfaceLayer = 8, hitBoxLayer = 9, interactiveLayer = 10, awkLayer = 11, robotLayer = 12, alarmLayer = 13;
	
	/// <summary>
	/// Called from Program's static constructor, so both levels are registered before Start loads
	/// level1 by name.
	/// </summary>
	public static void Register() {
		Application.AddLevel("level1", level1);
		Application.AddLevel("level2", level2);
	}
	
	private static void level1() {
		room();
		// Both awks sit at y 1 because their 2-unit boxes rest on the floor, whose top is at y 0.
		GameObject player = awk("Player", "Player", new Vector3(-60, 1, -60));
		GameObject enemy = awk("Enemy", "Enemy", new Vector3(60, 1, 60));
		enemy.AddComponent<AIControl>();
		// The player is woken before the enemy, whose AIControl looks up the object tagged Player
		// in its Awake.
		wake(player);
		wake(enemy);
		// Each node is 1 deep and centered half a unit in from a wall's inner face, so it lies
		// flush on the wall: z 99.5 spans 99 to 100, and the north wall's inner face is at z 100.
		wake(interactive<DataNode>("DataNode1", new Vector3(-60, 6, 99.5f), new Vector3(10, 12, 1)));
		wake(interactive<DataNode>("DataNode2", new Vector3(-99.5f, 6, -60), new Vector3(1, 12, 10)));
		// One prefab serves both the spawner panel and the robot placed by hand further down.
		GameObject alphaPrefab = GameObject.Prefab("Alpha", alpha);
		GameObject panel = interactive<AlphaSpawner>("SentinelSpawner", new Vector3(99.5f, 6, -60), new Vector3(1, 12, 10));
		// With the panel unturned at (99.5, 6, -60), this point lands at (90, 2, -60): 9.5 out
		// from the east wall and 2 above the floor, which is half of a robot body's height of 4.
		GameObject spawnPoint = make("SpawnPoint", panel.transform, new Vector3(-9.5f, -4, 0));
		spawnPoint.transform.rotation = Quaternion.LookRotation(-Vector3.right);
		// Both fields are set while the panel is still inactive, so AlphaSpawner has them when it
		// wakes.
		panel.GetComponent<AlphaSpawner>().alphaPrefab = alphaPrefab;
		panel.GetComponent<AlphaSpawner>().spawnPoint = spawnPoint.transform;
		wake(panel);
		Object.Instantiate(alphaPrefab, new Vector3(40, 2, 0), Quaternion.identity);
		rig(player);
		Objective objective = make("Objective", null, Vector3.zero).AddComponent<Objective>();
		objective.mission = new[] { "Mission: collect both data nodes and destroy the other awk.", "Sentinel spawner panels call a robot to your side." };
		objective.mail = new[] { "From: your employer", "The other awk works for a rival. Leave it no data." };
		// This matches the two DataNode panels placed above, and nextLevel chains level1 to
		// level2.
		objective.dataNodes = 2;
		objective.killEnemy = true;
		objective.nextLevel = "level2";
		wake(objective.gameObject);
	}
	
	private static void level2() {
		room();
		GameObject player = awk("Player", "Player", new Vector3(-60, 1, -60));
		GameObject enemy = awk("Enemy", "Enemy", new Vector3(60, 1, 60));
		enemy.AddComponent<AIControl>();
		// The employer is a plain 2-unit box on the awk layer, which Movement's hit sweep covers,
		// so flying awks can strike its Target.
		GameObject employer = box("Employer", null, awkLayer, new Vector3(-60, 1, 60), new Vector3(2, 2, 2));
		employer.AddComponent<Target>();
		wake(player);
		wake(enemy);
		wake(employer);
		rig(player);
		EndGame endGame = make("EndGame", null, Vector3.zero).AddComponent<EndGame>();
		endGame.employer = employer.GetComponent<Target>();
		endGame.enemy = enemy.GetComponent<Target>();
		// level2 leads back to level1, so the two levels loop.
		endGame.nextLevel = "level1";
		wake(endGame.gameObject);
	}
	
	/// <summary>A floor 200 across, four tall walls and a pillar in the middle; then the sound engine.</summary>
	private static void room() {
		// The floor spans y -2 to 0, so its top is at y 0, and it runs from -100 to 100 on both
		// axes.
		wake(box("Floor", null, surfaceLayer, new Vector3(0, -1, 0), new Vector3(200, 2, 200)));
		// The walls are 2 thick and centered at ±101, so their inner faces meet the floor's edges
		// at ±100. They are 204 long so the corners close, and 120 tall from y 0.
		wake(box("NorthWall", null, surfaceLayer, new Vector3(0, 60, 101), new Vector3(204, 120, 2)));
		wake(box("SouthWall", null, surfaceLayer, new Vector3(0, 60, -101), new Vector3(204, 120, 2)));
		wake(box("EastWall", null, surfaceLayer, new Vector3(101, 60, 0), new Vector3(2, 120, 204)));
		wake(box("WestWall", null, surfaceLayer, new Vector3(-101, 60, 0), new Vector3(2, 120, 204)));
		wake(box("Pillar", null, surfaceLayer, new Vector3(0, 60, 0), new Vector3(20, 120, 20)));
		wake(make("AkInitializer", null, Vector3.zero)).AddComponent<AkInitializer>();
	}
	
	/// <summary>An awk resting on the floor, facing up, with an alarm to lay.</summary>
	private static GameObject awk(string name, string tag, Vector3 position) {
		GameObject awk = box(name, null, awkLayer, position, new Vector3(2, 2, 2));
		awk.tag = tag;
		// The awk faces up, away from the floor, just as Movement leaves a body facing along the
		// normal of the surface it lands on. AIControl only picks directions on this facing side.
		awk.transform.rotation = Quaternion.LookRotation(Vector3.up);
		awk.AddComponent<Movement>();
		// Four HP matches the four pips that rig makes for hp and enemyHp.
		awk.AddComponent<Target>().MaxHP = 4;
		awk.AddComponent<CommonControl>();
		// Each awk gets its own Alarm prefab: a 6-unit trigger box on layer 13, one of the layers
		// Movement sweeps, so a flying awk meets it.
		awk.AddComponent<AlarmSpawner>().alarmPrefab = GameObject.Prefab("Alarm", () => {
			GameObject alarm = box("Alarm", null, alarmLayer, Vector3.zero, new Vector3(6, 6, 6));
			alarm.GetComponent<Collider>().isTrigger = true;
			alarm.AddComponent<Alarm>();
			return alarm;
		});
		return awk;
	}
	
	/// <summary>The camera rig: the camera with PlayerControl following the player, and the HUD with
	/// every renderer, text and transform that UI names.</summary>
	private static void rig(GameObject player) {
		// The rig starts at the player's position, and Follow keeps it on the player.
		GameObject root = make("Camera", null, player.transform.position);
		root.tag = "MainCamera";
		root.AddComponent<Camera>();
		root.AddComponent<PlayerControl>().player = player;
		root.AddComponent<Follow>().target = player.transform;
		// The HUD and its items are children of the inactive root, so none of them wakes before
		// the root does at the end.
		GameObject hud = make("HUD", root.transform, Vector3.zero);
		UI ui = hud.AddComponent<UI>();
		hud.AddComponent<InGameConsole>();
		ui.noise = hud.AddComponent<NoiseEffect>();
		ui.control = root.GetComponent<PlayerControl>();
		ui.consoleCamera = make("ConsoleCamera", hud.transform, Vector3.zero).AddComponent<Camera>();
		ui.arrowPrefab = GameObject.Prefab("Arrow", () => {
			GameObject arrow = make("Arrow", null, Vector3.zero);
			arrow.AddComponent<MeshRenderer>();
			return arrow;
		});
		// Each public UI field of type MeshRenderer, TextMesh or Transform gets a HUD child named
		// after the field. Each child has a MeshRenderer, and Program's Screen lists the enabled
		// ones as the shown HUD items.
		foreach (FieldInfo field in typeof(UI).GetFields()) {
			if (field.FieldType == typeof(MeshRenderer) || field.FieldType == typeof(TextMesh) || field.FieldType == typeof(Transform)) {
				GameObject item = make(field.Name, hud.transform, Vector3.zero);
				MeshRenderer renderer = item.AddComponent<MeshRenderer>();
				// alarmText gets a TextMesh whatever its field's type.
				TextMesh text = field.FieldType == typeof(TextMesh) || field.Name == "alarmText" ? item.AddComponent<TextMesh>() : null;
				// hp and enemyHp each get four pip children at x 0 to 3, one per HP. Because they
				// are grandchildren of the HUD, Screen does not list them.
				for (int i = 0; (field.Name == "hp" || field.Name == "enemyHp") && i < 4; i++) {
					make("pip", item.transform, new Vector3(i, 0, 0)).AddComponent<MeshRenderer>();
				}
				// The cast to object gives the nested conditional a common type across its three
				// kinds of value.
				field.SetValue(ui, field.FieldType == typeof(MeshRenderer) ? renderer : field.FieldType == typeof(TextMesh) ? text : (object)item.transform);
			}
		}
		wake(root);
	}
	
	private static GameObject interactive<T>(string name, Vector3 position, Vector3 size) where T : Component {
		// Layer 10 is in Movement's surface mask, so an awk can land on this box, and landing
		// calls Interactive.Interact.
		GameObject o = box(name, null, interactiveLayer, position, size);
		o.AddComponent<Interactive>();
		o.AddComponent<T>();
		return o;
	}
	
	/// <summary>A sentinel robot: its body, the model that turns with its feet and view cone, and the
	/// head whose hit box holds its Target.</summary>
	private static GameObject alpha() {
		GameObject body = box("Alpha", null, robotLayer, Vector3.zero, new Vector3(4, 4, 4));
		body.AddComponent<Rigidbody>();
		GameObject model = make("Model", body.transform, Vector3.zero);
		// At local y 3 the 2-unit head spans 2 to 4, which puts it on top of the body's upper face
		// at 2.
		GameObject head = box("Head", body.transform, hitBoxLayer, new Vector3(0, 3, 0), new Vector3(2, 2, 2));
		Alpha alpha = body.AddComponent<Alpha>();
		alpha.anim = model.AddComponent<Animator>();
		alpha.leftFoot = make("LeftFoot", model.transform, new Vector3(-1, -2, 0)).transform;
		alpha.rightFoot = make("RightFoot", model.transform, new Vector3(1, -2, 0)).transform;
		alpha.viewCone = make("ViewCone", model.transform, new Vector3(0, 3, 0)).transform;
		alpha.viewCone.localRotation = Quaternion.Euler(0, 90, 0);
		alpha.viewCone.gameObject.AddComponent<MeshRenderer>().material.color = new Color(1, 0.3f, 0.3f);
		// The Target sits on the head's hit box rather than on the body.
		alpha.target = head.AddComponent<Target>();
		alpha.highlighterPrefab = GameObject.Prefab("Marker", () => {
			GameObject marker = make("Marker", null, Vector3.zero);
			marker.AddComponent<MeshRenderer>();
			marker.AddComponent<Highlighter>();
			return marker;
		});
		return body;
	}
	
	private static GameObject box(string name, Transform parent, int layer, Vector3 position, Vector3 size) {
		GameObject o = make(name, parent, position);
		o.layer = layer;
		o.AddComponent<Collider>().size = size;
		o.AddComponent<MeshRenderer>();
		return o;
	}
	
	/// <summary>A new object under parent; a root starts inactive, so that its fields are set before Awake,
	/// as a scene does.</summary>
	private static GameObject make(string name, Transform parent, Vector3 localPosition) {
		GameObject o = new GameObject(name);
		if (parent == null) {
			o.SetActive(false);
		}
		// The parent is set before localPosition so that the position is taken relative to it; for
		// a root it is the world position.
		o.transform.parent = parent;
		o.transform.localPosition = localPosition;
		return o;
	}
	
	/// <summary>
	/// Returns the object so calls can chain, as room does with AkInitializer.
	/// </summary>
	private static GameObject wake(GameObject o) {
		o.SetActive(true);
		return o;
	}
}
