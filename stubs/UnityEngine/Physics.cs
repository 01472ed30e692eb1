// A stand-in for Unity, not Unity: box character controllers on the ground plane y = 0, rays against them, and the animator's values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class CharacterController : Collider
	{
		public Vector3 center;
		public float height = 2, radius = 0.5f;
		public bool isGrounded { get; private set; }

		Vector3 Corner(float sign) => transform.position + center + new Vector3(radius, height / 2, radius) * sign;

		/// <summary>
		/// Only the ground plane stops the motion, so the controller passes through every other
		/// collider, unlike Unity's.
		/// </summary>
		public void Move(Vector3 motion)
		{
			Vector3 p = transform.position + motion;
			float bottom = p.y + center.y - height / 2;
			isGrounded = bottom <= 0;
			if (isGrounded) p.y -= bottom;
			transform.position = p;
		}

		// The distance at which the ray enters the box, or -1 where it misses or starts inside.
		internal float Enter(Vector3 origin, Vector3 direction)
		{
			Vector3 min = Corner(-1), max = Corner(1);
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (direction[i] == 0)
				{
					if (origin[i] < min[i] || origin[i] > max[i]) return -1;
					continue;
				}
				float a = (min[i] - origin[i]) / direction[i], b = (max[i] - origin[i]) / direction[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			return near > 0 && near <= far ? near : -1;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (CharacterController c in Engine.Live().Where(g => (layerMask & 1 << g.layer) != 0).SelectMany(g => g.components.OfType<CharacterController>()))
			{
				float d = c.enabled ? c.Enter(origin, direction) : -1;
				if (d >= 0 && d <= maxDistance) hits.Add(new RaycastHit { point = origin + direction * d, collider = c });
			}
			return hits.ToArray();
		}
	}

	public class Animator : Behaviour
	{
		[NonSerialized] Dictionary<string, int> values = new Dictionary<string, int>();
		public void SetInteger(string name, int value) => values[name] = value;
		public int GetInteger(string name) => values.TryGetValue(name, out int v) ? v : 0;
	}
}
