using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a demo level as the program does, with its settings in a file of the test's own.</summary>
public abstract class Game {
	protected GameObject player, enemy;
	
	protected Game() {
		PlayerPrefs.path = Path.GetTempFileName();
	}
	
	/// <summary>The level, past its first console, with the enemy held still unless asked.</summary>
	protected void play(string level = "level1", bool enemyMoves = false) {
		Program.Start(level);
		player = GameObject.FindGameObjectWithTag("Player");
		enemy = GameObject.FindGameObjectWithTag("Enemy");
		enemy.GetComponent<AIControl>().enabled = enemyMoves;
		Program.Do("type exit");
		Program.Do("wait 0");
	}
	
	protected static GameObject find(string name) {
		return Application.scene.Find(g => g.name == name);
	}
	
	/// <summary>Runs frames until done, five seconds at most.</summary>
	protected static void until(System.Func<bool> done) {
		for (int i = 0; i < 300 && !done(); i++) {
			Program.Do("wait 0");
		}
		Assert.True(done());
	}
	
	/// <summary>Turns the player's view at a point, as the mouse would.</summary>
	protected void aim(Vector3 point) {
		Vector3 dir = Vector3.Normalize(point - player.transform.position);
		Camera.main.GetComponent<PlayerControl>().angles = new Vector2(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, -Mathf.Asin(dir.y) * Mathf.Rad2Deg);
		Program.Do("wait 0");
	}
	
	protected static void wait(float seconds) { Program.Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
}
