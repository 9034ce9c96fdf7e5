/*
 * Immutable command naming the buff item that changed; Changed is its only event type, sent by
 * ModelBaffs.Activate.
 */
using ServerData;

namespace Evolution.Protocols
{
	/// <summary>The player's buffs changed.</summary>
	public sealed class ModelBaffsEvent : Command
	{
		public readonly Type EventType;
		public readonly Item Model;

		public ModelBaffsEvent(Type eventType, Item model)
		{
			EventType = eventType;
			Model = model;
		}

		public enum Type
		{
			Changed,
		}
	}
}
