/*
 * Empty component; the attribute limits it to one per GameObject.
 */
using UnityEngine;
 
[DisallowMultipleComponent]
class SteamManager : MonoBehaviour
{
}
