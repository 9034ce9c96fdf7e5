/// <summary>Where a trash point of the location map comes from: the explorer's trash points or a point quest's units.</summary>
public enum TrashPointTypeE
{
	Explorer,
	PointQuest,
}
