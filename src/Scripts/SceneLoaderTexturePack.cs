/*
 * Picks the artwork and hint text for the loading screen. SetNextTexure unloads the previous
 * texture and builds a resource path from the requested screen type, loads the texture into the
 * art material, and then picks a hint phrase. Awake must run first, because it caches the material
 * that SetNextTexure writes to.
 */
using UnityEngine;
using System.Collections;

public class SceneLoaderTexturePack : MonoBehaviour
{
	#region nested

	public	enum TextureType
	{
		Default,
		PvpInfo,
		Runner,
		TestBattle
	}

	#endregion //nested
	
	const	int			TEXTURES_COUNT	= 8;
	const	string		Stem			= "SceneLoader/frame_full";
	
	Material	_artMaterial;
	
	public UITexture	Art;
	Shader				ArtShader;
	
	public	UILabel		HintLabel;
	public	UIPanel		Panel;
	
	public Texture2D	CurrentTexture;
	
	int					_currentTexId;

	public int RandomId {

		// Random.Range with ints excludes the maximum, so this yields 1 to 8 inclusive.
		get { return UnityEngine.Random.Range ( 1, TEXTURES_COUNT + 1 ); }
	}

	void Awake() {

		_artMaterial = Art.material;
	}
	
	public	void SetNextTexure(TextureType texType = TextureType.Default) {

		// The previous texture is released before the new one is loaded, so only one loader image
		// stays in memory.
		if (CurrentTexture != null)
			Resources.UnloadAsset(CurrentTexture);
		
		ServerData.LoaderPhrases.TypeE phraseType = ServerData.LoaderPhrases.TypeE.Battle;
		var	texturePath	= Stem;

		int tmpTexId;
		switch (texType) 
		{				
			case TextureType.Default:
				tmpTexId = _currentTexId;
				// Rerolls until the id differs from the last one, so the same frame never appears
				// twice in a row. The path becomes, for example, "SceneLoader/frame_full3".
				do {
					_currentTexId = RandomId;
				} 
				while (_currentTexId == tmpTexId);
				texturePath += _currentTexId;
				break;
		
			case TextureType.PvpInfo:
				texturePath += "_PVP_Info";
				phraseType = ServerData.LoaderPhrases.TypeE.PVP;
				break;
				
			case TextureType.Runner:
				texturePath += "_Runner";
				phraseType = ServerData.LoaderPhrases.TypeE.Runner;
				break;
				
			case TextureType.TestBattle:
				int tmp = _currentTexId;
				do {
					_currentTexId = RandomId;
				} 
				while (_currentTexId == tmp);
				texturePath += _currentTexId;
				phraseType = ServerData.LoaderPhrases.TypeE.TestBattle;
				break;
		}		
		// A PvP battle start forces PvP phrases, overriding the phrase type chosen by the switch
		// above.
		if (ModelGame.I != null && ModelGame.I.StartBattleData != null)
		{			
			if (ModelGame.I.StartBattleData.IsPvP)
			{
				phraseType = ServerData.LoaderPhrases.TypeE.PVP;
			}
		}
		
		CurrentTexture = Utils.LoadResource(texturePath) as Texture2D;		
		_artMaterial.mainTexture = CurrentTexture;
		
		RandomizeText(phraseType);
	}
	
	void RandomizeText(ServerData.LoaderPhrases.TypeE type) {

		// Collects the phrases of the given type whose MinLevel..MaxLevel range includes the
		// player's level, both bounds inclusive, and shows one at random. If none match, it keeps
		// the default text.
		Assets.Plugins.Common.IntEx playerLevel = ModelGame.I.Player.Level.CurrentValue;
		var	text = "Hello there!";
		var	texts = new ArrayList();			
		
		foreach (var p in ModelGame.I.ServerData.LoaderPhrases.Values) {

			if (p.MinLevel <= playerLevel && playerLevel <= p.MaxLevel && p.Type == type) texts.Add(p.Text);
		}
		
		if (texts.Count > 0) text = (string)texts[Random.Range(0, texts.Count)];
		
		HintLabel.text = text;
	}
}
