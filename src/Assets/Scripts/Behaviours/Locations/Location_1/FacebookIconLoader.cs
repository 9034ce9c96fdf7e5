/*
 * Loads a friend's Facebook profile picture into a texture and shows a default image until it
 * arrives. Unity cannot start a coroutine on an inactive object, so Init starts the download only
 * while enabled and otherwise leaves it to OnEnable. _isLoadedPhoto keeps the same friend's
 * picture from being requested on every enable.
 */
using System.Collections;
using Evolution;
using Evolution.GameModel;
using UnityEngine;

public class FacebookIconLoader : MonoBehaviour
{ 
    public UITexture Icon;
    public UITexture Default;

    private bool _isLoadedPhoto;
    private bool _isEnable;

    internal ModelBuildingEmbassy.Friend Friend { get; private set; }
    
    private void OnEnable()
    {
        _isEnable = true;
        if (!_isLoadedPhoto && Friend != null)
        {
            _isLoadedPhoto = true;
            StartCoroutine(SetIcon(Friend.Id));
        }
    }

    private void OnDisable()
    {
        _isEnable = false;
    }

    internal void Init(ModelBuildingEmbassy.Friend friend)
    {
        // Resets to the default image before loading the new friend's picture.
        Default.gameObject.SetActive(true);
        Icon.gameObject.SetActive(false);
        Friend = friend;
        if (_isEnable)
        {
            _isLoadedPhoto = true;
            StartCoroutine(SetIcon(Friend.Id));
        }
        else
        {
            _isLoadedPhoto = false;
        }
    }

    private IEnumerator SetIcon(string facebookId)
    {
        var www = new WWW("https://graph.facebook.com/" + facebookId + "/picture");
        yield return www;
        // When the request fails, the default image stays visible.
        if(www.error != null)
            yield break;
        Texture2D photoTexture = www.texture;
        if (photoTexture != null)
        {
            Icon.mainTexture = photoTexture;
            Default.gameObject.SetActive(false);
            Icon.gameObject.SetActive(true);
        }
    }
}
