/*
 * Shows a single sprite from an NGUI atlas through a UITexture. It uses the atlas texture as the
 * UITexture's main texture and sets uvRect to the sprite's inner rect converted to texture
 * coordinates. ExecuteInEditMode makes Start run in the editor as well. Assigning atlas or
 * spriteName does not refresh the display; UpdateSprite or SetSprite must be called for that.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
[ExecuteInEditMode]
public class TextureSprite : MonoBehaviour {
	
	[SerializeField]
	private UIAtlas _atlas;
	
	[SerializeField] 
	private string _spriteName;
	
	public UIAtlas atlas
	{
		get
		{
			return _atlas;
		}
		set
		{
			_atlas = value;
		}
	}
	
	public string spriteName
	{
		get{ return _spriteName; }
		set{ _spriteName = value; }
	}
	
	private UITexture _texture;
	
	void Start()
	{
		UpdateSprite ();
	}
	
	/// <summary>
	/// _texture is assigned only in UpdateSprite; before UpdateSprite runs, this only stores the
	/// name and leaves uvRect unchanged.
	/// </summary>
	public void SetSprite(string spriteName){
		_spriteName = spriteName;
		var spite = _atlas.GetSprite(_spriteName);
		if (spite != null && _texture != null) {
			_texture.uvRect = NGUIMath.ConvertToTexCoords (spite.inner, _texture.mainTexture.width, _texture.mainTexture.height);
		}
	}
	
	public void UpdateSprite()
	{
		_texture = GetComponent<UITexture>();
		if (_texture == null)
		{
			Debug.LogError ("not found UITexture");
			return;
		}
		
		if (_atlas == null)
		{
			Debug.LogError ("not found UIAtlas");
			return;
		}
		
		_texture.mainTexture = _atlas.texture;
		SetSprite (_spriteName);
	}
}
