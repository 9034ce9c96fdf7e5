/// <summary>
/// Отладочные выключатели вида боя (по умолчанию всё показывается)
/// </summary>
internal static class GameModelDebugButtons
{
	/// <summary>Не показывать кровь на экране при уроне</summary>
	internal static bool DoNotShowBlood;

	/// <summary>Не подсвечивать цель</summary>
	internal static bool DestroyHighlight;
}
