/// <summary>
/// Слои анимаций юнита: основная и добавочная (смешивается поверх)
/// </summary>
public enum UnitAnimationLayerE
{
	BaseAnimationLayer = 0,
	AdditiveAnimationLayer = 1
}
