/*
 * Publishes an EditorHierarchyChanged command on the main command stream when OnHierarchyChanged
 * runs.
 */
using UnityEngine;
using Yarx;

public class EditorEvents {
	static EditorEvents() {
	}

	static void OnHierarchyChanged() {
        CommandsStreams.Main.OnNext(new Assets.Plugins.Evolution.Protocols.GUICommands.EditorHierarchyChanged());
	}
}
