/*
 * Component that exposes one camera transform and an ordered array of slot transforms.
 */
using UnityEngine;

public class ArenaPivots : MonoBehaviour
{	
	public Transform Camera;
	public Transform[] Slots;
}
