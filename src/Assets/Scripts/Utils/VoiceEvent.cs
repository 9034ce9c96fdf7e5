/*
 * Holds one sound event's profile, type, position, payload and volume.
 */
using ServerData;
using UnityEngine;

public class VoiceEvent
{
	public int ProfileId;
	public SoundProfileEntry.EventE Type;
	public Vector3 Pos = Vector3.zero;
	public object Data;
	public float Volume = 1;
}
