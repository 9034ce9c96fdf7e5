/*
 * Marks a route point with a flag that tells obstacle spawning to skip it.
 */
using UnityEngine;

public class RunnerRoutePoint : MonoBehaviour
{
	public bool DontSpawnObstacles;
}
