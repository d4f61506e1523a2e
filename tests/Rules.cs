/*
 * Checks the rules the features depend on. Target, StateMachine, the angle helpers and
 * RigidbodyController are tried on objects built in the test. Collisions, level completion and
 * console replies are run in a played level through Game's helpers.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules and branches that the features rest on.</summary>
public class Rules : Game {
	
	[Fact]
	public void TargetClampsItsHpAndKillsOnEveryDamageAtZero() {
		// Setting MaxHP to 4 leaves HP at 1, and HP 9 is clamped to 4. Damage 6 stops at 0, and a
		// further hit at 0 fires OnKill again, giving 2 kills.
		Target t = new GameObject("t").AddComponent<Target>();
		t.MaxHP = 4;
		Assert.Equal(1, t.HP);
		t.HP = 9;
		Assert.Equal(4, t.HP);
		int kills = 0;
		t.OnKill += s => kills++;
		t.Damage(6, null);
		t.Damage(1, null);
		Assert.Equal(0, t.HP);
		Assert.Equal(2, kills);
	}
	
	[Fact]
	public void StateMachineFiltersTheRequestAndKeepsStateTimeOnReEntry() {
		StateMachine<Movement.State> fsm = new StateMachine<Movement.State>();
		// Bouncing is filtered to Moving. Asking again for the current state keeps its 2 s, while
		// a different state starts again from 0.
		fsm.Filter = s => s == Movement.State.Bouncing ? Movement.State.Moving : s;
		fsm.Change(Movement.State.Bouncing);
		Assert.Equal(Movement.State.Moving, fsm.Current);
		fsm.Update(2);
		fsm.Change(Movement.State.Moving);
		Assert.Equal(2, fsm.StateTime);
		fsm.Change(Movement.State.Normal);
		Assert.Equal(0, fsm.StateTime);
	}
	
	[Fact]
	public void AngleToolsWrapIntoRangeAndTowardsTheOtherAngle() {
		// The angle helpers give -0.5 rad → 2π - 0.5 and -90° → 270 when wrapped into range. Taken
		// towards the other angle, 6.2 rad near 0.1 gives about -0.083, and 350° near 0 gives -10.
		Assert.Equal(2 * Mathf.PI - 0.5f, (-0.5f).ToAngleRange(), 4);
		Assert.Equal(6.2f - 2 * Mathf.PI, 6.2f.ClosestAngle(0.1f), 4);
		Assert.Equal(270, (-90f).ToDegreeRange(), 4);
		Assert.Equal(-10, 350f.ClosestDegree(0), 4);
	}
	
	[Fact]
	public void TwoFlyingAwksDeflectEachOtherWithoutDamage() {
		play();
		// The enemy comes down -z towards the player's click, and the head-on meeting bounces both
		// with no HP lost.
		enemy.transform.position = new Vector3(-60, 1, 40);
		enemy.GetComponent<Movement>().Go(-Vector3.forward);
		Program.Do("click");
		until(() => player.GetComponent<Movement>().FSM.Current == Movement.State.Bouncing);
		Assert.Equal(Movement.State.Bouncing, enemy.GetComponent<Movement>().FSM.Current);
		Assert.Equal(1, player.GetComponent<Target>().HP);
		Assert.Equal(1, enemy.GetComponent<Target>().HP);
	}
	
	[Fact]
	public void WithoutKillEnemyTheNodesAloneFinishTheLevel() {
		play();
		Objective objective = find("Objective").GetComponent<Objective>();
		objective.killEnemy = false;
		objective.dataNodes = 1;
		Program.Do("click");
		until(() => UI.Instance.GetComponent<InGameConsole>().open);
		Assert.Contains("Mission accomplished", UI.Instance.console.text);
	}
	
	[Fact]
	public void RigidbodyControllerStopsWithinOneUnitOfItsTarget() {
		play();
		wait(0.1f); // the first ground probe waits for 0.1 s of game time
		GameObject body = new GameObject("body");
		body.transform.position = new Vector3(-30, 2, -30);
		body.AddComponent<Collider>().size = new Vector3(4, 4, 4);
		body.AddComponent<Rigidbody>();
		RigidbodyController controller = body.AddComponent<RigidbodyController>();
		// The target is 5 units away horizontally. The controller stops more than 0.5 and at most
		// 1 unit short.
		controller.target = new Vector3(-30, 0, -25);
		controller.mode = RigidbodyController.Mode.Target;
		until(() => controller.mode == RigidbodyController.Mode.Stop);
		Vector3 left = controller.target - body.transform.position;
		left.y = 0;
		Assert.True(left.magnitude <= 1.0f && left.magnitude > 0.5f, "stopped at " + left.magnitude);
	}
	
	[Fact]
	public void TheConsoleAnswersAnUnknownCommandOrValue() {
		Program.Start("level1");
		// Both a wrong command and a wrong value get the same reply, and the sensitivity stays at
		// its default of 5.
		Program.Do("type fly away");
		Assert.Contains("Unknown command: fly away", UI.Instance.console.text);
		Program.Do("type sensitivity high");
		Assert.Contains("Unknown command: sensitivity high", UI.Instance.console.text);
		Assert.Equal(5, PlayerControl.GetSensitivity());
	}
}
