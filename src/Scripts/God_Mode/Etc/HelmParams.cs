using UnityEngine;

/// <summary>
/// На корне модели юнита: надевать ли на неё части шлема (части "head"); false - модель со своим шлемом
/// </summary>
public class HelmParams : MonoBehaviour
{
	public bool ShowHelmet = true;
}
