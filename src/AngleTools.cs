/*
 * Extension methods for angles. ToAngleRange wraps radians into [0, 2π] and ToDegreeRange wraps
 * degrees into [0, 360], with both ends inclusive. The Closest variants shift an angle by whole
 * turns to within half a turn of another; for example, 350° next to 10° becomes −10°. Each loop
 * moves one turn per pass.
 */
using UnityEngine;

public static class AngleTools {
	public static float ToAngleRange(this float angle) {
		while(angle > 2.0f * Mathf.PI) {
			angle -= 2.0f * Mathf.PI;
		}
		while(angle < 0.0f) {
			angle += 2.0f * Mathf.PI;
		}
		return angle;
	}
	
	public static float ClosestAngle(this float angle, float other) {
		while(angle > other + Mathf.PI) {
			angle -= 2.0f * Mathf.PI;
		}
		while(angle < other - Mathf.PI) {
			angle += 2.0f * Mathf.PI;
		}
		return angle;
	}
	
	public static float ToDegreeRange(this float angle) {
		while(angle > 360.0f) {
			angle -= 360.0f;
		}
		while(angle < 0.0f) {
			angle += 360.0f;
		}
		return angle;
	}
	
	public static float ClosestDegree(this float angle, float other) {
		while(angle > other + 180.0f) {
			angle -= 360.0f;
		}
		while(angle < other - 180.0f) {
			angle += 360.0f;
		}
		return angle;
	}
}
