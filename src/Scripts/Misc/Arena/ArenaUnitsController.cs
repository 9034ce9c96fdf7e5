/*
 * On Start, measures the distance from the first player slot to every enemy slot in the far,
 * middle and near arrays, and keeps the smallest and largest as read-only properties. CalcDist
 * folds each array into these shared values, so Start must seed them first. ArenaSlot holds an id
 * and three positions, and its Position reads and writes the same value as FarPosition.
 */
using UnityEngine;

public class ArenaPivots2 : MonoBehaviour
{	
	public Transform Camera;
	public Transform CameraUp;
	public Transform[] PlayerSlots;
	public Transform[] EnemySlotsFar;
	public Transform[] EnemySlotsMiddle;
	public Transform[] EnemySlotsNear;

	public Transform Player
	{
		get {
			// Null when there are no player slots, which makes Start skip the distance pass.
			return PlayerSlots.Length > 0 ? PlayerSlots[0] : null;
		}
	}

	public float MinEnemyDistForPlr {
		get;
		private set;
	}
	
	public float MaxEnemyDistForPlr {
		get;
		private set;
	}
	
	public void Start()
	{
		// Seeded so that any real distance replaces them. With no player slot they stay at
		// float.MaxValue and 0.
		MinEnemyDistForPlr = float.MaxValue;
		MaxEnemyDistForPlr = 0.0f;
		if (Player != null)
		{
			Vector3 pos = Player.position;
			CalcDist(pos, EnemySlotsFar);
			CalcDist(pos, EnemySlotsMiddle);
			CalcDist(pos, EnemySlotsNear);
		}
	}
	
	private void CalcDist(Vector3 pos, Transform[] nodes)
	{
		foreach (var node in nodes)
		{
			float dist = Vector3.Distance(pos, node.position);
			if (dist < MinEnemyDistForPlr)
			{
				MinEnemyDistForPlr = dist;
			}
			if (dist > MaxEnemyDistForPlr)
			{
				MaxEnemyDistForPlr = dist;
			}
		}
	}
}

public class ArenaSlot
{
	private Vector3 _farPosition;
	private Vector3 _middlePosition;
	private Vector3 _nearPosition;
	
	public ArenaSlot(int id)
	{
		Id = id;
	}

	public Vector3 Position
	{
		get { return _farPosition; }
		set { _farPosition = value; }
	}

	public Vector3 FarPosition
	{
		get { return _farPosition; }
		set { _farPosition = value; }
	}
	
	public Vector3 MiddlePosition
	{
		get { return _middlePosition; }
		set { _middlePosition = value; }
	}

	public Vector3 NearPosition
	{
		get { return _nearPosition; }
		set { _nearPosition = value; }
	}

	public int Id
	{
		get;
		private set;
	}
}
