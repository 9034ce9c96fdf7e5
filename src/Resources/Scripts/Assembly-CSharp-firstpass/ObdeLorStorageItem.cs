/// <summary>
/// Shows one link button's state: true shows the sign-out label on a red background, false the
/// sign-in label on green.
/// </summary>
public class ObdeLorStorageItem : UnityEngine.MonoBehaviour {
    public UnityEngine.GameObject SignInLabel;
    public UnityEngine.GameObject SignOutLabel;
    public UISprite Background;

    public void SetStatus(bool status) {
        SignInLabel.SetActive(!status);
        SignOutLabel.SetActive(status);
        Background.spriteName = status ? "button_red" : "button_green";
    }
}
