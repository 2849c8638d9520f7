// Stand-in for the Unity engine: only what the mod, the game's stand-in and the host call.
// There is no rotation: a world position is the parent's plus the local one, and forward is +z.
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		public string name;

		/// <summary>Takes the object out of the scene at once.</summary>
		public static void Destroy(Object o) {
			// Only a GameObject is affected, and only by detaching it from its parent; anything
			// else passed in is left as it was, whereas Unity destroys components as well.
			if (o is GameObject g) g.transform.SetParent(null, false);
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;

		public T[] GetComponentsInChildren<T>() {
			var l = new List<T>();
			Juntar(transform, l);
			return l.ToArray();
		}

		private static void Juntar<T>(Transform t, List<T> l) {
			foreach (var c in t.gameObject.componentes) if (c is T x) l.Add(x);
			for (int i = 0; i < t.childCount; i++) Juntar(t.GetChild(i), l);
		}
	}

	public class MonoBehaviour : Component {
		public MonoBehaviour() { gameObject = new GameObject(GetType().Name); }
	}

	public class GameObject : Object {
		public readonly Transform transform;
		internal readonly List<Component> componentes = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObject = this };
		}

		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			componentes.Add(c);
			return c;
		}
	}

	public class Transform : Component {
		private Transform pai;
		private readonly List<Transform> filhos = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent => pai;
		public int childCount => filhos.Count;
		public Transform GetChild(int i) { return filhos[i]; }
		public Vector3 forward => new Vector3(0, 0, 1);

		public Vector3 position {
			get { return pai == null ? localPosition : pai.position + localPosition; }
			set { localPosition = pai == null ? value : value - pai.position; }
		}

		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 mundo = position;
			pai?.filhos.Remove(this);
			pai = p;
			p?.filhos.Add(this);
			if (worldPositionStays) position = mundo;
		}

		public Transform Find(string n) {
			// Only a direct child with exactly this name is matched; unlike Unity, a path with
			// slashes is not followed down the hierarchy.
			return filhos.Find(f => f.gameObject.name == n);
		}
	}

	/// <summary>The item art is a blank placeholder: a fixed box around its object.</summary>
	public class Renderer : Component {
		public Vector3 center, size;
		public Bounds bounds => new Bounds(transform.position + center, size);
	}

	public struct Bounds {
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 extents => size * 0.5f;
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3})", x, y, z); }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	public static class Time {
		/// <summary>Seconds of game time; the host advances it each frame.</summary>
		public static float time;
	}
}
