// The cloud copy of the save (Google Drive on Android, iCloud on iOS): the model hands it each save and
// tells it what the player did with a save offered from the cloud; the device tells it when the cloud
// account connects or the cloud data changed.
internal interface ICloudManager
{
	void PutData(byte[] bytes, bool force, string suffix);
	void GameSaved();
	void LoadLoaded(string cloudKey);
	void LoadCanceled(string cloudKey);
	void OnCloudConnected();
	void DataInCloudUpdated(string keyName);
	void DataInCloudDirectoryUpdated(string keyName);
	void Update();
	void CheckWithNewestOtherDevice(bool forceOldMode);
}
