/// <summary>
/// Как живёт эффект FxManager: LifeTime - сколько секунд (0 - пока идут частицы), AutoKill - убрать
/// эффект, когда он отыграл, DeactivateMeshesOnKill - при удалении сразу спрятать его меши
/// </summary>
public class FxParams
{
	public float LifeTime;
	public bool AutoKill;
	public bool DeactivateMeshesOnKill;

	public FxParams(float lifeTime = 0f, bool autoKill = false, bool deactivateMeshesOnKill = false)
	{
		LifeTime = lifeTime;
		AutoKill = autoKill;
		DeactivateMeshesOnKill = deactivateMeshesOnKill;
	}
}
