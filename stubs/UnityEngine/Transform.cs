// Stand-in for the Unity engine: UnityEngine.Transform — the hierarchy (parent, ordered children) and
// positions without rotation or scale maths: position = parent.position + localPosition.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		[SerializeField] Vector3 m_LocalPosition;

		internal Transform() { }

		public Vector3 localPosition
		{
			get => m_LocalPosition;
			set => m_LocalPosition = value;
		}

		public Vector3 position
		{
			get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
			set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
		}

		/// <summary>
		/// Always identity and read-only in this stub, unlike Unity, where rotation gives the world
		/// rotation and can be set.
		/// </summary>
		public Quaternion rotation => Quaternion.identity;

		public Transform parent
		{
			get => m_Parent;
			set => SetParent(value, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, m_Parent)) return;
			for (Transform t = p; t != null; t = t.m_Parent)
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Transform.SetParent: " + name + " cannot be parented under itself or its child");
					return;
				}
			Vector3 world = position;
			GameObject go = gameObject;
			GameObject.ChangeHierarchy(go, () =>
			{
				if (m_Parent != null) m_Parent.m_Children.Remove(this);
				else GameObject.sceneRoots.Remove(go);
				m_Parent = p;
				if (p != null) p.m_Children.Add(this);
				else if (!go.isAsset && !go.destroyed) GameObject.sceneRoots.Add(go);
			});
			if (worldPositionStays) position = world;
		}

		public int childCount => m_Children.Count;

		public Transform GetChild(int index) => m_Children[index];

		// A child by name, or a descendant by "a/b" path of direct-child names (inactive ones included).
		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.FindDirectChild(part);
				if (t == null) return null;
			}
			return t;
		}

		public Transform FindChild(string n) => Find(n);

		internal Transform FindDirectChild(string n)
		{
			foreach (Transform c in m_Children)
				if (c.name == n) return c;
			return null;
		}

		// Enumerates the children by index, as Unity does (reparenting during the loop skips some).
		public IEnumerator GetEnumerator() => new Enumerator(this);

		sealed class Enumerator : IEnumerator
		{
			readonly Transform outer;
			int index = -1;
			public Enumerator(Transform outer) { this.outer = outer; }
			public object Current => outer.GetChild(index);
			public bool MoveNext() => ++index < outer.childCount;
			public void Reset() { index = -1; }
		}

		internal override void DestroyCore()
		{
			Debug.LogError("Can't destroy Transform component of '" + name + "'. Destroy the GameObject instead.");
		}
	}
}
