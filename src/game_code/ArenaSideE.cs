/// <summary>The sides of the battle arena: the player's on the left, the enemies' on the right.</summary>
public enum ArenaSideE
{
	Left,
	Right,
}
