/// <summary>
/// Holds the result of a runner run. One constructor records duration, obstacle hits, missile
/// pickups and average speed; the other sets only the fail text and leaves the other values at
/// their defaults.
/// </summary>
public class RunnerStats
{
	public float Duration { get; private set; }

	public int ObstacleHitCount { get; private set; }

	public int MissilePickupCount { get; private set; }

	public float AverageSpeed { get; private set; }

	public string FailText { get; private set; }

	public RunnerStats(float duration, int obstacleHiCount, int missilePickupCount, float averageSpeed)
	{
		Duration = duration;
		ObstacleHitCount = obstacleHiCount;
		MissilePickupCount = missilePickupCount;
		AverageSpeed = averageSpeed;
	}

	public RunnerStats(string failText)
	{
		FailText = failText;
	}
}
