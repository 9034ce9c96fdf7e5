// Stands in for PlayMaker's action attributes (HutongGames.PlayMaker, not rebuilt): ActionCategory,
// RequiredField, UIHint, CheckForComponent only describe an action to PlayMaker's editor; nothing reads
// them at run time. (Tooltip is UnityEngine's TooltipAttribute.)
using System;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Only Time here; PlayMaker's enum has many categories.
	/// </summary>
	public enum ActionCategory { Time }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category) { }
		public ActionCategoryAttribute(ActionCategory category) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute { }

	public enum UIHint { Variable, Animation }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute
	{
		public CheckForComponentAttribute(Type type0) { }
	}
}
