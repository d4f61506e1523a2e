/*
 * Plays the demo levels as a user would and checks each feature end to end. play() from Game
 * starts a level past its opening console. From then on each test acts only through Program.Do
 * commands (look, click, alt, esc, type, wait) and the aim, wait and until helpers, and it asserts
 * on the player, the enemy, the robots and the UI singleton. until runs at most 300 frames and
 * then fails, so a feature that never happens fails its test instead of hanging it.
 */
using UnityEngine;
using Xunit;

/// <summary>One test a feature of the game, through the demo levels and typed input.</summary>
public class Features : Game {
	/// <summary>
	/// Found through Camera.main on each use, so it follows whichever main camera is active at that
	/// moment.
	/// </summary>
	private PlayerControl control { get { return Camera.main.GetComponent<PlayerControl>(); } }
	private Movement movement { get { return player.GetComponent<Movement>(); } }
	private Target hp { get { return player.GetComponent<Target>(); } }
	
	/// <summary>
	/// The asserted angles fit a turn of 0.4 × sensitivity degrees per look unit: at the default of
	/// 5, look 10 gives a yaw of 20, and look 0 100 would give a pitch of -200 but stops at -89.
	/// </summary>
	[Fact]
	public void LookingTurnsTheViewWithPitchClampedAndNotIntoTheSurface() {
		play();
		Program.Do("look 10 0");
		Assert.Equal(20, control.angles.x, 3);
		Program.Do("look 0 100");
		Assert.Equal(-89, control.angles.y, 3);
		Program.Do("look 0 -100");
		Assert.True(movement.direction.y > -0.001f, "the player rests on the floor and can't look into it");
	}
	
	/// <summary>
	/// At sensitivity 8 the factor is 3.2, so look 10 -10 gives a yaw of 32, and with invert on a
	/// pitch of -32, where the uninverted sign would give +32.
	/// </summary>
	[Fact]
	public void SensitivityAndInvertedLookAreSetFromTheConsoleAndKept() {
		Program.Start("level1");
		Program.Do("type sensitivity 8");
		Program.Do("type invert on");
		PlayerPrefs.path = PlayerPrefs.path; // read back from the file, as the next run does
		Assert.Equal(8, PlayerControl.GetSensitivity());
		Assert.True(PlayerControl.GetInverted());
		Program.Do("type exit");
		Program.Do("look 10 -10");
		Assert.Equal(32, control.angles.x, 3);
		Assert.Equal(-32, control.angles.y, 3);
	}
	
	/// <summary>
	/// The reticle is blue at the start and red when looking 45 degrees down. Aiming at the point
	/// at x = -100 turns it white, and the flight then stops at x = -99 facing +x.
	/// </summary>
	[Fact]
	public void AClickFliesToTheSurfaceUnderTheReticleWhoseColourTellsWhereOneCanGo() {
		play();
		Assert.Equal(Color.blue, UI.Instance.reticle.material.color);
		Program.Do("look 0 45");
		Assert.Equal(Color.red, UI.Instance.reticle.material.color);
		aim(new Vector3(-100, 30, -60));
		Assert.Equal(Color.white, UI.Instance.reticle.material.color);
		Program.Do("click");
		until(() => movement.FSM.Current == Movement.State.Normal);
		Assert.Equal(-99, player.transform.position.x, 3);
		Assert.True((player.transform.forward - Vector3.right).magnitude < 1e-4f);
	}
	
	/// <summary>
	/// The robot's path is cleared and its pathfinder disabled so it stands still under the aim.
	/// The player is still Moving after the kill, which is the flying on.
	/// </summary>
	[Fact]
	public void FlyingIntoARobotsHeadKillsItAndFliesOnButASurvivorBouncesTheFlyer() {
		play();
		Alpha robot = Alpha.All[0];
		robot.GetComponent<NormalPathFinder>().Clear();
		robot.GetComponent<NormalPathFinder>().enabled = false;
		aim(robot.target.transform.position);
		Program.Do("click");
		until(() => robot.target.HP == 0);
		Assert.True(UI.Instance.targetHit.enabled);
		Assert.False(robot.enabled);
		Assert.False(find("Head").GetComponent<Collider>() == null);
		until(() => UI.Instance.enemyAlarm.enabled);
		Assert.Equal(Movement.State.Moving, movement.FSM.Current);
		until(() => movement.FSM.Current == Movement.State.Normal);
		
		enemy.GetComponent<Target>().HP = 3;
		// Puts the enemy 20 units from the player on the line to the aimed point, so the flight
		// meets it. With HP 3 it survives at 2.
		enemy.transform.position = player.transform.position + Vector3.Normalize(new Vector3(-60, 1, -60) - player.transform.position) * 20;
		aim(new Vector3(-60, 1, -60));
		Program.Do("click");
		until(() => enemy.GetComponent<Target>().HP == 2);
		Assert.Equal(Movement.State.Bouncing, movement.FSM.Current);
	}
	
	/// <summary>
	/// The enemy is sent at the player twice from (-60, 1, -20) along -z. HP goes from 2 to 1 and
	/// then 0, and the HUD is checked after each hit.
	/// </summary>
	[Fact]
	public void BeingHurtShowsOnTheHudAndDyingReloadsTheLevel() {
		play();
		hp.HP = 2;
		int deaths = InGameConsole.PlayerDeaths;
		for (int hit = 0; hit < 2; hit++) {
			until(() => enemy.GetComponent<Movement>().FSM.Current == Movement.State.Normal);
			enemy.transform.position = new Vector3(-60, 1, -20);
			enemy.GetComponent<Movement>().Go(-Vector3.forward);
			until(() => hp.HP == 1 - hit);
			if (hit == 0) {
				Assert.Equal(0.5f, UI.Instance.noise.grainIntensityMin, 3);
				Assert.False(UI.Instance.hp.GetChild(1).renderer.enabled);
				until(() => UI.Instance.damage.enabled);
				// The camera points away from the view the look angles alone give, so something
				// besides them has turned it after the hit.
				Assert.NotEqual(Quaternion.Euler(control.angles.y, control.angles.x, 0) * Vector3.forward, Camera.main.transform.forward);
			}
		}
		Assert.True(UI.Instance.gameOverText.enabled);
		Assert.Equal(deaths + 1, InGameConsole.PlayerDeaths);
		// The old player is gone 2.9 s after death and a new one exists 0.2 s later, so the reload
		// falls between 2.9 and 3.1 s.
		wait(2.9f);
		Assert.Null(GameObject.FindGameObjectWithTag("Player"));
		wait(0.2f);
		Assert.NotNull(GameObject.FindGameObjectWithTag("Player"));
	}
	
	/// <summary>
	/// The alarm appears where the player stands. Recharging takes longer than 9.5 s and ends
	/// within until's 300 frames after that.
	/// </summary>
	[Fact]
	public void AnAlarmIsLaidOnReleasingAlternateAndRecharges() {
		play();
		AlarmSpawner spawner = player.GetComponent<AlarmSpawner>();
		Alarm laid = null;
		spawner.OnSpawn += a => laid = a;
		Program.Do("alt");
		Program.Do("wait 0");
		Assert.Equal(0, spawner.spawnCooldownCharge);
		Assert.True(spawner.isSpawning);
		until(() => laid != null);
		Assert.Equal(player, laid.parentAwk);
		Assert.Equal(new Vector3(-60, 1, -60), laid.transform.position);
		wait(9.5f);
		Assert.False(UI.Instance.alarmReady.enabled);
		until(() => UI.Instance.alarmReady.enabled);
		Assert.Equal(1, spawner.spawnCooldownCharge);
		
		enemy.transform.position = new Vector3(-60, 1, -30);
		enemy.GetComponent<Movement>().Go(-Vector3.forward);
		until(() => UI.Instance.enemyDetected.enabled);
	}
	
	/// <summary>
	/// With spawnIfPossible set, the enemy stays 0.1 s at (-60, 1, 0) before flying off along +x.
	/// The player's click at the starting aim then raises the alarm warning.
	/// </summary>
	[Fact]
	public void FlyingThroughTheEnemysAlarmWarnsThePlayerAndAlertsTheEnemy() {
		play();
		enemy.transform.position = new Vector3(-60, 1, 0);
		enemy.GetComponent<AlarmSpawner>().spawnIfPossible = true;
		wait(0.1f);
		enemy.GetComponent<Movement>().Go(Vector3.right);
		until(() => enemy.GetComponent<Movement>().FSM.Current == Movement.State.Normal);
		Program.Do("click");
		until(() => UI.Instance.enemyAlarm.enabled);
		until(() => movement.FSM.Current == Movement.State.Normal);
		// Behind the pillar the enemy can't see the player: only the alarm sends it at him.
		enemy.transform.position = new Vector3(20, 1, -30);
		enemy.GetComponent<AIControl>().enabled = true;
		Movement enemyMovement = enemy.GetComponent<Movement>();
		until(() => enemyMovement.FSM.Current == Movement.State.Moving);
		// A dot product above 0.99 keeps the enemy's heading within about 8 degrees of the line
		// from (20, 1, -30) to the player.
		Assert.True(Vector3.Dot(enemyMovement.direction, Vector3.Normalize(player.transform.position - new Vector3(20, 1, -30))) > 0.99f);
	}
	
	/// <summary>
	/// The first click at the starting aim collects a node, taking HP from 1 to 2. The flights back
	/// to the start and then to (-60, 6, 100) change neither the HP nor the count.
	/// </summary>
	[Fact]
	public void LandingOnADataNodeHealsAndCountsItOnce() {
		play();
		Program.Do("click");
		until(() => UI.Instance.dataNodeCollected.enabled);
		Assert.Equal(2, hp.HP);
		Assert.Equal("[1/2]", UI.Instance.dataNodeCounter.text);
		aim(new Vector3(-60, 1, -60));
		Program.Do("click");
		wait(2);
		aim(new Vector3(-60, 6, 100));
		Program.Do("click");
		wait(2);
		Assert.Equal("[1/2]", UI.Instance.dataNodeCounter.text);
		Assert.Equal(2, hp.HP);
	}
	
	/// <summary>
	/// A landing by the player turns the panel green and makes a friendly robot. Once that robot
	/// dies the panel is Interactive again, and the enemy's landing turns it red.
	/// </summary>
	[Fact]
	public void ASpawnerPanelSpawnsARobotOnTheLandersSideAndReArmsWhenItDies() {
		play();
		GameObject panel = find("SentinelSpawner");
		aim(panel.transform.position);
		Program.Do("click");
		until(() => Alpha.All.Count == 2);
		Alpha robot = Alpha.All[1];
		Assert.True(robot.friendly);
		Assert.Equal(Color.green, panel.GetComponent<Renderer>().material.color);
		Assert.Equal(new Vector3(90, 2, -60), robot.transform.position);
		wait(0.5f);
		Assert.True(robot.GetComponent<NormalPathFinder>().isPathing);
		Assert.NotEqual(new Vector3(90, 2, -60), robot.transform.position);
		robot.target.Damage(1, enemy);
		Assert.True(panel.GetComponent<Interactive>().enabled);
		
		enemy.transform.position = new Vector3(60, 1, -60);
		enemy.GetComponent<Movement>().Go(Vector3.right);
		until(() => Alpha.All.Count == 3);
		Assert.False(Alpha.All[2].friendly);
		Assert.Equal(Color.red, panel.GetComponent<Renderer>().material.color);
	}
	
	/// <summary>
	/// The player stands towards -z from the robot, so facing 0 looks away (Normal) and facing 180
	/// looks at him (Chase). Each facing is set on both the body and the model.
	/// </summary>
	[Fact]
	public void ARobotSeesOnlyInItsConeAndFiresASecondIntoTheChaseAfterItsWindUp() {
		play();
		Alpha robot = Alpha.All[0];
		robot.transform.position = new Vector3(-60, 2, -20);
		robot.GetComponent<NormalPathFinder>().Clear();
		foreach (float facing in new[] { 0f, 180f }) {
			robot.Face(Quaternion.Euler(0, facing, 0) * Vector3.forward, true);
			robot.anim.transform.rotation = Quaternion.Euler(0, facing, 0);
			robot.GetComponent<NormalPathFinder>().ScheduleImmediateRepath();
			Program.Do("wait 0");
			Assert.Equal(facing == 0 ? Alpha.State.Normal : Alpha.State.Chase, robot.FSM.Current);
		}
		until(() => robot.FSM.Current == Alpha.State.Attacking);
		Assert.False(robot.GetComponent<NormalPathFinder>().enabled);
		// HP is still 1 at 1.2 s after Attacking is first seen and 0 at 1.3 s, which places the
		// shot between the two.
		wait(1.2f);
		Assert.Equal(1, player.GetComponent<Target>().HP);
		wait(0.1f);
		Assert.Equal(0, player.GetComponent<Target>().HP);
	}
	
	/// <summary>
	/// Within 0.1 s of the enemy being placed at (-60, 1, 60), the compass turns from translucent
	/// blue to red, only the first HP segment of the enemy shows, and DANGER rises.
	/// </summary>
	[Fact]
	public void TheEnemyShowsOnTheHudAndAttacksThePlayerItSees() {
		play("level1", true);
		Assert.Equal(new Color(0, 0.62f, 1, 0.25f), UI.Instance.compassInner.sharedMaterial.color);
		enemy.transform.position = new Vector3(-60, 1, 60);
		wait(0.1f);
		Assert.Equal(Color.red, UI.Instance.compassInner.sharedMaterial.color);
		Assert.True(UI.Instance.enemyHp.transform.GetChild(0).renderer.enabled);
		Assert.False(UI.Instance.enemyHp.transform.GetChild(1).renderer.enabled);
		Assert.True(AkSoundEngine.parameters[AK.GAME_PARAMETERS.DANGER] > 0);
		until(() => UI.Instance.enemyLock.enabled);
		until(() => hp.HP == 0);
	}
	
	/// <summary>
	/// The marker and arrow exist 0.1 s after the death and are gone at 7.6 s.
	/// </summary>
	[Fact]
	public void AFriendlyRobotKilledByAnotherLeavesAMarkerWithAnArrowFor7AndAHalfSeconds() {
		play();
		Alpha robot = Alpha.All[0];
		robot.SetFriendly();
		robot.target.Damage(1, enemy);
		Assert.True(UI.Instance.enemyDetected.enabled);
		wait(0.1f);
		Assert.Single(Highlighter.All);
		Assert.NotNull(find("Arrow"));
		wait(7.5f);
		Assert.Empty(Highlighter.All);
		Assert.Null(find("Arrow"));
	}
	
	/// <summary>
	/// With both nodes in, the console stays closed until the enemy dies. The kill pauses at once,
	/// and typing exit loads level index 1 on the next frame.
	/// </summary>
	[Fact]
	public void TheLevelIsDoneWhenItsNodesAreInAndTheEnemyIsDead() {
		play();
		Program.Do("click");
		wait(2);
		aim(new Vector3(-100, 6, -60));
		Program.Do("click");
		wait(2);
		Assert.Equal("[2/2]", UI.Instance.dataNodeCounter.text);
		Assert.False(UI.Instance.GetComponent<InGameConsole>().open);
		enemy.GetComponent<Target>().Damage(1, player);
		Assert.Equal(0, Time.timeScale);
		Assert.Contains("Mission accomplished", UI.Instance.console.text);
		Program.Do("type exit");
		Program.Do("wait 0");
		Assert.Equal(1, Application.loadedLevel);
	}
	
	/// <summary>
	/// The opening console ignores esc until exit closes it. A console opened later by esc also
	/// closes with esc.
	/// </summary>
	[Fact]
	public void TheConsoleOpensTheLevelPausedAndEscapeLeavesItOnlyAfterTheFirstTime() {
		Program.Start("level1");
		Assert.Equal(0, Time.timeScale);
		Assert.Contains("collect both data nodes", UI.Instance.console.text);
		Program.Do("esc");
		Assert.True(UI.Instance.console.renderer.enabled);
		Program.Do("type exit");
		Assert.Equal(1, Time.timeScale);
		Assert.False(UI.Instance.console.renderer.enabled);
		Program.Do("esc");
		Assert.Equal(0, Time.timeScale);
		Program.Do("type mail");
		Assert.Contains("From: your employer", UI.Instance.console.text);
		Program.Do("esc");
		Assert.Equal(1, Time.timeScale);
	}
	
	/// <summary>
	/// One frame after the KilledEmployer ending, level index 0 is loaded.
	/// </summary>
	[Fact]
	public void KillingTheEmployerRecordsTheChoiceAndLoadsTheNextLevel() {
		play("level2");
		Program.Do("click");
		until(() => EndGame.CurrentState == EndGame.State.KilledEmployer);
		Program.Do("wait 0");
		Assert.Equal(0, Application.loadedLevel);
	}
	
	/// <summary>
	/// After the killing hit the rig's root stays where the player last stood.
	/// </summary>
	[Fact]
	public void TheCameraRigFollowsThePlayerUntilHeIsGone() {
		play();
		Program.Do("click");
		wait(2);
		Assert.Equal(player.transform.position, Camera.main.transform.position);
		Vector3 last = player.transform.position;
		hp.Damage(1, enemy);
		wait(0.1f);
		Assert.Equal(last, UI.Instance.transform.root.position);
	}
}
