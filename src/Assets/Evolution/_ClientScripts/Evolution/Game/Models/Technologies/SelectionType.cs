namespace Evolution.GameModel.Technologies
{
	// Which technologies or conditions a search takes: all, the completed ones, the incomplete ones;
	// Exactly takes them all as they are, whatever their state.
	public enum SelectionType
	{
		/// <summary>
		/// The member order fixes the numeric values, so keep it wherever those values are stored
		/// or sent.
		/// </summary>
		All,
		OnlyCompleted,
		OnlyIncompleted,
		Exactly
	}
}
