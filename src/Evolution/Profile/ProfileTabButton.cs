/*
 * Tab header button that swaps its sprite between the selected and unselected names. Through a
 * static reference, selecting one button visually deselects whichever button was selected before.
 */
using UnityEngine;

public class ProfileTabButton : MonoBehaviour
{
    public Transform Tab;
    public UISprite Sprite;
    public string SelectedSpriteName;
    public string UnselectedSpriteName;
    public ProfileTab TabType;
    public UISprite NewBage;

    /// <summary>
    /// Shared across all instances, so it spans every tab group.
    /// </summary>
    private static ProfileTabButton _selectedButton;

    internal void Select()
    {
        if (_selectedButton != null)
        {
            _selectedButton.Sprite.spriteName = _selectedButton.UnselectedSpriteName;
            _selectedButton.IsSelected = false;
        }
        Sprite.spriteName = SelectedSpriteName;
        _selectedButton = this;
        this.IsSelected = true;
    }

    public bool IsSelected { get; private set; }
}
