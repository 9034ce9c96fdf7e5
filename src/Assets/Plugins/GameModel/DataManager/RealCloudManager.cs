using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols;

// The cloud save through the device (UnityApi's cloud calls): while the cloud account is connected, each
// save is written to the cloud under "save" plus a suffix (the player's level), and the cloud's saves are
// looked at when the account connects or the cloud data changes: the newest one not yet offered is offered
// to the player (CloudDataIncome), who loads or refuses it.
internal class RealCloudManager : ICloudManager
{
	private const string KeyPrefix = "save";

	private readonly HashSet<string> _handledKeys = new HashSet<string>();
	private bool _connected;
	private bool _needCheck;
	private bool _checking;
	private bool _saveDirty;

	public void PutData(byte[] bytes, bool force, string suffix)
	{
		if (bytes == null || bytes.Length == 0 || (!_connected && !force))
			return;
		UnityApi.WriteBytesToIcloudForKey(KeyPrefix, bytes, () => { }, suffix);
	}

	public void GameSaved()
	{
		_saveDirty = true;
	}

	public void LoadLoaded(string cloudKey)
	{
		_handledKeys.Add(cloudKey);
	}

	public void LoadCanceled(string cloudKey)
	{
		_handledKeys.Add(cloudKey);
	}

	public void OnCloudConnected()
	{
		_connected = true;
		_needCheck = true;
	}

	public void DataInCloudUpdated(string keyName)
	{
		_needCheck = true;
	}

	public void DataInCloudDirectoryUpdated(string keyName)
	{
		_needCheck = true;
	}

	public void Update()
	{
		if (!_connected)
			return;

		if (_saveDirty && ModelGame.I != null)
		{
			_saveDirty = false;
			ModelGame.I.PutSaveToCloud(false);
		}

		if (_needCheck && !_checking)
		{
			_needCheck = false;
			_checking = true;
			UnityApi.GetCloudKeysWithPrefix(KeyPrefix, OnKeys);
		}
	}

	// The player asks for the cloud's saves now (in the old drive layout when forceOldMode).
	public void CheckWithNewestOtherDevice(bool forceOldMode)
	{
		if (_checking)
			return;
		_checking = true;
		UnityApi.GetCloudKeysWithPrefix(KeyPrefix, OnKeys, forceOldMode);
	}

	// The newest key (they sort by the time written into them) not yet offered.
	private void OnKeys(string[] keys)
	{
		string newest = null;
		if (keys != null)
		{
			foreach (var key in keys)
			{
				if (!_handledKeys.Contains(key) && (newest == null || string.CompareOrdinal(key, newest) > 0))
					newest = key;
			}
		}

		if (newest == null)
		{
			_checking = false;
			return;
		}

		var cloudKey = newest;
		UnityApi.GetBytesFromIcloudForKey(cloudKey, 0, (size, bytes) =>
		{
			_checking = false;
			if (bytes == null || size <= 0)
				return;
			var data = ModelGame.GetGameSaveData(Convert.ToBase64String(bytes, 0, Math.Min(size, bytes.Length)));
			if (data == null)
				return;
			data.CloudKey = cloudKey;
			CommandsStreams.Main.OnNext(new CloudDataIncome(data, false));
		});
	}
}
