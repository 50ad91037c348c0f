// Stand-in for the Unity engine: [DisallowMultipleComponent] (editor-only; no effect here).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class DisallowMultipleComponent : Attribute { }
}
