// How an effect made by FxManager.NewFx lives: for LifeTime seconds (0: as long as its emitters say),
// killed by itself at the end (AutoKill), its meshes hidden when killed (DeactivateMeshesOnKill).
public class FxParams
{
	public float LifeTime;
	public bool AutoKill;
	public bool DeactivateMeshesOnKill;

	public FxParams() : this(0f, true, false)
	{
	}

	public FxParams(float lifeTime, bool autoKill, bool deactivateMeshesOnKill)
	{
		LifeTime = lifeTime;
		AutoKill = autoKill;
		DeactivateMeshesOnKill = deactivateMeshesOnKill;
	}
}
