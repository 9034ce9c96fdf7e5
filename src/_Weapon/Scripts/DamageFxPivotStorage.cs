/*
 * Component that only holds one stored Vector3 for other code to set or read.
 */
using UnityEngine;

class DamageFxPivotStorage : MonoBehaviour
{
	public Vector3 Stored;
}
