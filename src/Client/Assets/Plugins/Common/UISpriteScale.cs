/*
 * Each frame, keeps the object's height scale equal to UIRoot.manualHeight and scales its width by
 * the same factor, so the proportions it had at Start are kept.
 */
using UnityEngine;

public class UISpriteScale : MonoBehaviour
{
    public Camera uiCamera;

    private Transform mTrans;

    private UIRoot mRoot;

    private UISprite mSprite;

    private Vector3 mLocalScale;

    // Use this for initialization
    private void Start()
    {
        if (uiCamera == null)
        {
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }
        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        mTrans = transform;
        mSprite = GetComponent<UISprite>();
        // The Start scale is the reference for the aspect ratio.
        mLocalScale = mTrans.localScale;
    }

    // Update is called once per frame
    private void Update()
    {
        var scale = mLocalScale;
        // Start scale (200, 100) with manualHeight 720 gives (1440, 720).
        scale.x = scale.x * UIRoot.manualHeight / scale.y;
        scale.y = UIRoot.manualHeight;

        // The transform is only written when the value actually changes.
        if (mTrans.localScale != scale)
        {
            mTrans.localScale = scale;
        }
    }
}
