namespace Yarx.Subjects
{
	// What happened to a ReactiveList, as its subscribers are told.
	public enum ReactiveListCommand
	{
		NewList,
		Add,
		AddRange,
		Remove,
		Clear,
	}
}
