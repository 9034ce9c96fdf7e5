/// <summary>
/// Win-row variant that shows the rating gain with a plus sign.
/// </summary>
public class PVPWinLogEntry : PVPLogEntry
{
	protected override void OnInit()
	{
		Income.text = "+" + Record.Raiting;
	}
}
