// Stand-in for the Unity engine: the namespace UnityEngine.UI exists so the scripts' `using UnityEngine.UI;`
// lines compile (no type from it is used).
namespace UnityEngine.UI
{
	internal class UIMarker { }
}
