/*
 * One crosshair piece: its outward direction, its sprite, and its active and inactive sprite
 * names.
 */
using UnityEngine;

public class TargetPart : MonoBehaviour
{
	public Vector2 Direction;
	public UISprite Sprite;
	public string ActiveSpriteName;
	public string InactiveSpriteName;
}
