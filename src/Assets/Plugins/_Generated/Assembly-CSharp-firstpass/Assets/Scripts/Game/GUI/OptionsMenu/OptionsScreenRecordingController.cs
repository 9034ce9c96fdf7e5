/*
 * Shows the screen-recording row on the options grid with a Yes/No label that toggles
 * ModelGame.I.IsScreenRecordingEnabled, and removes the row when recording is not available.
 */
using UnityEngine;

public class OptionsScreenRecordingController : MonoBehaviour
{
	#region auto
	public UIGrid Grid;
	public UILabel YesNoLabel;
#endregion

	void OnEnable()
	{
		if (!Assets.Plugins.Common.UnityApi.IsScreenRecordingAvailable)
		{
			// The row is deactivated first because Destroy takes effect only at the end of the
			// frame, and the grid is repositioned after that.
			gameObject.SetActiveRecursively(false);
			Object.Destroy(gameObject);
			Grid.Reposition();
		}
	}

	void Start()
	{
		UpdateYesNoLabel();
	}

	void OnScreenRecordingClick()
	{
		ModelGame.I.IsScreenRecordingEnabled = !ModelGame.I.IsScreenRecordingEnabled;
		UpdateYesNoLabel();
	}

	void UpdateYesNoLabel()
	{
		YesNoLabel.text = ModelGame.I.ServerData.GetPhrase(ModelGame.I.IsScreenRecordingEnabled ? "Yes" : "No");
	}
}
