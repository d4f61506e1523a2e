// Stand-in for the engine's NoiseEffect image effect: keeps its grain settings, draws nothing.
using UnityEngine;

public class NoiseEffect : MonoBehaviour {
	public float grainIntensityMin = 0.1f;
	public float grainIntensityMax = 0.2f;
	public float grainSize = 2f;
}
