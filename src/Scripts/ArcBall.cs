/*
 * Spins an object when the left mouse button drags across it, then lets the spin fade out and
 * eases the object back to its rest rotation. Each frame, Update casts a ray from ObjectCamera
 * into the ObjectRenderLayer layer. It turns the grab point and the current hit point into a
 * rotation axis and speed, which the code at its end applies.
 */
using UnityEngine;

public class ArcBall : MonoBehaviour
{
    /// <summary>
    /// Each frame the speed is multiplied by this value: 10 becomes 9, then 8.1, and so on until it
    /// is 0.01 or less, when it drops to 0.
    /// </summary>
    public float Damping = 0.9f;
    public float Speed = 0.1f;
    public float ReturnSpeed = 0.5f;

    public Camera ObjectCamera;
    
    /// <summary>
    /// The grab point, measured from the object's position, stays fixed for the whole drag, so the
    /// angle grows as the mouse moves away from it.
    /// </summary>
    Vector3 _vDown;
    Vector3 _vDrag;
    bool _dragging;
    float _angularVelocity;
    Vector3 _rotationAxis;
    Transform _self;

    Vector3 _lastMousePosition;

    void Awake()
    {
        _self = transform;
        _dragging = false;
        _angularVelocity = 0.0f;
        _rotationAxis = Vector3.zero;
    }

    void Update()
    {
        if( Input.GetMouseButton( 0 ) )
        {
            // If the button is held but the mouse does not move, the drag ends, so the next
            // movement takes a new grab point.
            if(Input.mousePosition != _lastMousePosition )
            {
                var ray = ObjectCamera.ScreenPointToRay( Input.mousePosition );
                RaycastHit hit;

                if( Physics.Raycast( ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("ObjectRenderLayer") ) )
                {
                    if( hit.collider.gameObject.layer == LayerMask.NameToLayer( "ObjectRenderLayer" ) )
                    {
                        if( !_dragging )
                        {
                            _vDown = hit.point - _self.position;
                            _dragging = true;
                        }
                        else
                        {
                            _vDrag = hit.point - _self.position;
                            // The axis is perpendicular to both vectors, and the angle in degrees
                            // is scaled by Speed.
                            _rotationAxis = Vector3.Cross( _vDown, _vDrag );
                            _angularVelocity = Vector3.Angle( _vDown, _vDrag ) * Speed;
                        }
                    }
                }
                else
                    _dragging = false;
            }
            else
                _dragging = false;

            _lastMousePosition = Input.mousePosition;
        }

        if( Input.GetMouseButtonUp( 0 ) )
            _dragging = false;

        if( _angularVelocity > 0.0f )
        {
            _self.RotateAround( _rotationAxis, _angularVelocity * Time.deltaTime );
            _angularVelocity = _angularVelocity > 0.01f ? _angularVelocity * Damping : 0.0f;
        }
        else
            _self.localRotation = Quaternion.Lerp( _self.localRotation, Quaternion.identity, Time.deltaTime * ReturnSpeed );
    }
}
