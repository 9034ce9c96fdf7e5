/*
 * A Unity component whose Start is empty, so it adds no behaviour.
 */
using UnityEngine;
using Yarx;

public class ResourceCounterListController : MonoBehaviour
{
	void Start () {
		
	}
}
