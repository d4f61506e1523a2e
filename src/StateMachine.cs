/*
 * Holds a current state, passes each requested change through an optional Filter, and resets
 * StateTime only when the state actually changes.
 */
using System;

public class StateMachine<States> where States : struct {
	
	public float StateTime;
	public Func<States, States> Filter;
	
	public States Current { get; private set; }
	
	public void Change(States next) {
		if (Filter != null)
			next = Filter(next);
		if (!next.Equals(Current)) {
			Current = next;
			StateTime = 0f;
		}
	}
	
	public void Update(float dt) {
		StateTime += dt;
	}
	
}
