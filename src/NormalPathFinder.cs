using UnityEngine;

/// <summary>
/// Follows a nav mesh path to the goal, corner by corner, through the RigidbodyController.
/// </summary>
public class NormalPathFinder : PathFinder {
	
	public bool isPathing;
	
	private NavMeshPath path = new NavMeshPath();
	private int corner;
	
	public override void Go(Vector3 pos) {
		isPathing = NavMesh.CalculatePath(transform.position, pos, -1, path);
		corner = 0;
		if (isPathing) {
			nextCorner();
		}
	}
	
	public void Clear() {
		isPathing = false;
		controller.mode = RigidbodyController.Mode.Stop;
	}
	
	protected override void Update() {
		base.Update();
		// The controller falls back to Stop on reaching a corner.
		if (isPathing && controller.mode == RigidbodyController.Mode.Stop) {
			nextCorner();
		}
	}
	
	private void nextCorner() {
		// The first corner is where the body stands.
		corner++;
		if (corner < path.corners.Length) {
			base.Go(path.corners[corner]);
		} else {
			isPathing = false;
		}
	}
}
