// Stand-in for postVHSPro, the VHS/CRT camera post-processing effect (a third-party asset): no rendering here,
// so it is an empty MonoBehaviour that Startup can find on the camera and enable.
using UnityEngine;

public class postVHSPro : MonoBehaviour {
}
