/// <summary>
/// Holds a lifetime and a remove-on-disable flag set by the constructor.
/// </summary>
public class SwfParams
{
	public float LifeTime;

	public bool RemoveOnDisable;

	public SwfParams(float lifeTime, bool removeOnDisable = false)
	{
		LifeTime = lifeTime;
		RemoveOnDisable = removeOnDisable;
	}
}
