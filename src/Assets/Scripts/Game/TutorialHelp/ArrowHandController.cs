/*
 * Points an arrow sprite in one of four directions by rotating and mirroring its object whenever
 * Direction is set.
 */
using UnityEngine;

/* 
 * Script creates animation of hand with arrow. 
 * Hand indicates on building, where you need to build it
 */
public class ArrowHandController : MonoBehaviour {
    /*
     * Types of animation
     */
    public enum ArrowDirection { Up, Down, Right, Left }

    public UISprite ArrowSprite;

    private ArrowDirection _direction;

    private void Start() {
        // Falls back to the first child sprite when none was assigned in the inspector.
        if (ArrowSprite == null) {
            ArrowSprite = GetComponentInChildren<UISprite>();
        }
    }

    public ArrowDirection Direction {
        get {
            return _direction;
        }
        // The new direction is applied to the transform immediately.
        set {
            _direction = value;
            UpdateDirection();
        }
    }

    /// <summary>
    /// Only the z rotation and x scale are overwritten, and other axes keep their values. Up is 90
    /// degrees and Down is 270. Left is Right mirrored by x scale -1 rather than rotated 180
    /// degrees, so the sprite is not turned upside down.
    /// </summary>
    private void UpdateDirection() {
        Vector3 euler = transform.localRotation.eulerAngles;
        Vector3 scale = transform.localScale;
        switch (_direction) {
            case ArrowDirection.Up:
                euler.z = 90;
                scale.x = 1;
                break;
            case ArrowDirection.Down:
                euler.z = 270;
                scale.x = 1;
                break;
            case ArrowDirection.Right:
                euler.z = 0;
                scale.x = 1;
                break;
            case ArrowDirection.Left:
                euler.z = 0;
                scale.x = -1;
                break;
        }
        transform.localRotation = Quaternion.Euler(euler);
        transform.localScale = scale;
    }
}
