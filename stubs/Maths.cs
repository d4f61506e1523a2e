// Stand-in for the engine's maths (UnityEngine): Vector3, Vector2, Quaternion, Color, Mathf and Random.
// Plain maths only; System.Numerics carries the rotations.
using System;
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 down { get { return new Vector3(0, -1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }

		/// <summary>
		/// Any index but 0 or 1 reads z, and there is no setter; Unity's indexer also writes and
		/// throws IndexOutOfRangeException outside 0..2.
		/// </summary>
		public float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public void Normalize() { this = Normalize(this); }

		public static Vector3 Normalize(Vector3 v) {
			float m = v.magnitude;
			return m > 1e-5f ? v / m : zero;
		}

		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static Vector3 Reflect(Vector3 d, Vector3 n) { return d - 2f * Dot(d, n) * n; }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static Vector3 operator *(float f, Vector3 a) { return a * f; }
		public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.x / f, a.y / f, a.z / f); }

		internal N.Vector3 n { get { return new N.Vector3(x, y, z); } }
		internal static Vector3 from(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Quaternion {
		internal N.Quaternion q;

		public static Quaternion identity { get { return new Quaternion { q = N.Quaternion.Identity }; } }

		/// <summary>Degrees; z first, then x, then y, as the engine turns.</summary>
		public static Quaternion Euler(float x, float y, float z) {
			return new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad) };
		}

		public static Quaternion Euler(Vector3 v) { return Euler(v.x, v.y, v.z); }

		public static Quaternion LookRotation(Vector3 forward) {
			forward.Normalize();
			if (forward.magnitude == 0)
				return identity;
			return Euler(-Mathf.Asin(forward.y) * Mathf.Rad2Deg, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0);
		}

		public static Quaternion Inverse(Quaternion r) { return new Quaternion { q = N.Quaternion.Inverse(r.q) }; }

		public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion { q = a.q * b.q }; }
		public static Vector3 operator *(Quaternion r, Vector3 v) { return Vector3.from(N.Vector3.Transform(v.n, r.q)); }
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1) { }

		public static Color white { get { return new Color(1, 1, 1); } }
		public static Color red { get { return new Color(1, 0, 0); } }
		public static Color green { get { return new Color(0, 1, 0); } }
		public static Color blue { get { return new Color(0, 0, 1); } }
		public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
		public static Color black { get { return new Color(0, 0, 0); } }

		public override string ToString() { return string.Format("RGBA({0:F2}, {1:F2}, {2:F2}, {3:F2})", r, g, b, a); }
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Rad2Deg = 180f / PI;
		public const float Deg2Rad = PI / 180f;

		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sin(float a) { return (float)Math.Sin(a); }
		public static float Cos(float a) { return (float)Math.Cos(a); }
		/// <summary>
		/// Clamps its input, so values just past ±1 give ±π/2; Unity's Mathf.Asin returns NaN for
		/// them.
		/// </summary>
		public static float Asin(float a) { return (float)Math.Asin(Clamp(a, -1, 1)); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static float Clamp(float v, float min, float max) { return Math.Max(min, Math.Min(max, v)); }

		/// <summary>Gradient noise in 0..1: hashed unit gradients at the lattice corners, blended smoothly.</summary>
		public static float PerlinNoise(float x, float y) {
			int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
			float fx = x - xi, fy = y - yi;
			float u = fx * fx * fx * (fx * (fx * 6 - 15) + 10), v = fy * fy * fy * (fy * (fy * 6 - 15) + 10);
			float a = grad(xi, yi, fx, fy), b = grad(xi + 1, yi, fx - 1, fy);
			float c = grad(xi, yi + 1, fx, fy - 1), d = grad(xi + 1, yi + 1, fx - 1, fy - 1);
			float n = a + u * (b - a) + v * (c + u * (d - c) - a - u * (b - a));
			return Clamp(0.5f + n * 0.7071f, 0, 1);
		}

		private static float grad(int xi, int yi, float dx, float dy) {
			uint h = unchecked((uint)(xi * 374761393 + yi * 668265263));
			h = (h ^ (h >> 13)) * 1274126177;
			float angle = (h & 0xffff) / 65536f * 2 * PI;
			return Cos(angle) * dx + Sin(angle) * dy;
		}
	}

	public static class Random {
		/// <summary>
		/// Seeded with 1, so every run draws the same sequence, unlike Unity, whose seed differs
		/// from run to run.
		/// </summary>
		private static System.Random rng = new System.Random(1);

		/// <summary>
		/// NextDouble stays below 1, so max itself never comes out; Unity's float Range can return
		/// max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		/// <summary>max is left out.</summary>
		public static int Range(int min, int max) { return rng.Next(min, max); }
	}
}
