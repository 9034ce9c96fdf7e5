/*
 * A UILabel whose text is looked up from a phrase key instead of being set directly. Assigning
 * Phrase_ or calling SetPhrase stores the key and refreshes the text. Awake refreshes once if the
 * game model and its server data already exist. Start subscribes so that every
 * ServerDataStorageChanged message refreshes the text again, until OnDestroy disposes the
 * subscription.
 */
using ServerData;
using Yarx;

using Evolution.Protocols;
using UnityEngine;

/// <summary>
/// Very simple script that text label has get phrase from phraselist and show at the begining
/// </summary>

[AddComponentMenu("NGUI/Interaction/Phrase Label")]
[ExecuteInEditMode]
public class PhraseLabel : UILabel
{
	private CompositeDisposable _subscriptions = new CompositeDisposable();

	public bool ModelPhrase = true;
	public string Phrase = string.Empty;

	
	public string Phrase_
	{
		get { return Phrase; }
		set { SetPhrase(value); }
	}

	public void SetPhrase(string value)
	{
		Phrase = value;
		UpdateText();
	}

	public void UpdateText()
	{
		// When ModelPhrase is false the key is still stored, but the label text is left as it is.
		if (!ModelPhrase)
			return;

		// In play mode the key is resolved through the live server data; in the editor, where the
		// component also runs, Utils.GetPhrase resolves it instead.
		if (Application.isPlaying)
		{
			base.text = ModelGame.I.ServerData.GetPhrase(Phrase);
		}
		else
		{
			base.text = Utils.GetPhrase(Phrase);
		}
	}

	private void Awake()
	{
		if (ModelGame.I != null && ModelGame.I.ServerData!= null)
		{
			UpdateText();
		}
	}

	private void Start()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ServerDataStorageChanged>(OnServerDataStorageChanged));
	}

	private void OnServerDataStorageChanged(ServerDataStorageChanged obj)
	{
		UpdateText();
	}

	private void OnDestroy()
	{
		_subscriptions.Dispose();
	}
}
