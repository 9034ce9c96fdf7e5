using UnityEngine;

/// <summary>
/// Точки на щите юнита, куда видно попадания пуль
/// </summary>
public class HitMissCache : MonoBehaviour
{
	public Transform[] HitTransforms = new Transform[0];
}
