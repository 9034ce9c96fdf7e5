/*
 * Marks a button with the WindowPVP tab it selects.
 */
using UnityEngine;

public class PVPTabButton : MonoBehaviour
{
	public WindowPVP.Tab Tab;
}
