// The tab panels of the profile screen (ProfileTabPanel's buttons).
public enum ProfileTabType
{
	Summary,
	Inventory,
	Squad
}
