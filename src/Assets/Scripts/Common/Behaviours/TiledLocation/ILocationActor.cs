using System;
using UnityEngine;

/// <summary>Something the player can select and tap on the location map: a bot (SwfBot) or a trash/game point.</summary>
public interface ILocationActor
{
	event Action<ILocationActor> ButtonClickEvent;
	event Action<ILocationActor> FrameClickEvent;

	Transform GetTransform();
	SwfBot GetBot();
	LocationTrashGamePointController GetTrashGamePoint();
	void StartPingAnim();
}
