/*
 * Moves and turns a free camera from keyboard and mouse input each frame. Yaw and pitch are kept
 * as running angles, seeded from the transform in Start and changed only while the right mouse
 * button is held. Each frame they are rebuilt into a rotation, and the position is moved from the
 * keys.
 */
using UnityEngine;

public class FlyCam : MonoBehaviour
{

    private float rotationX = 0.0f;
    private float rotationY = 0.0f;

    public float cameraSensitivity = 90;
    public float climbSpeed = 4.0f;
    public float normalMoveSpeed = 10.0f;
    public float slowMoveFactor = 0.25f;
    public float fastMoveFactor = 3.0f;

    void Start()
    {
        var euler = transform.localEulerAngles;
        rotationX = euler.y;
        // DeltaAngle maps an Euler x of 350 to -10, so the stored pitch becomes 10, which matches
        // the rotation about Vector3.left built in Update.
        rotationY = -Mathf.DeltaAngle(0f, euler.x);
    }

    void Update()
    {
        if ( Input.GetKey( KeyCode.Mouse1 )) {

            rotationX += Input.GetAxis ("Mouse X") * cameraSensitivity * Time.deltaTime;
            rotationY += Input.GetAxis ("Mouse Y") * cameraSensitivity * Time.deltaTime;
            // Clamping to ±90 keeps the camera from flipping over the vertical.
            rotationY = Mathf.Clamp (rotationY, -90, 90);

            // The rotation is rebuilt from the running angles each frame, yaw about world up and
            // then pitch, so no roll can build up.
            transform.localRotation = Quaternion.AngleAxis( rotationX, Vector3.up);
            transform.localRotation *= Quaternion.AngleAxis( rotationY, Vector3.left);
        }

        // Moves at a fixed speed scaled by deltaTime; the slow, fast and climb
        // settings are not used.
        float f = normalMoveSpeed * Time.deltaTime;

        // The else-if chain lets only one key act per frame, in the order W, S, A, D, Space,
        // LeftShift, so holding W and D moves only forward. Space and LeftShift move along world
        // up; the others move along the camera's own axes.
        if( Input.GetKey ( KeyCode.W ) ) {
            transform.position += transform.forward * f;
        }
        else if( Input.GetKey ( KeyCode.S ) ) { 
            transform.position -= transform.forward * f; 
        }
        else if( Input.GetKey ( KeyCode.A ) ) { 
            transform.position -= transform.right * f; 
        }
        else if( Input.GetKey ( KeyCode.D ) ) { 
            transform.position += transform.right * f; 
        }
        else if( Input.GetKey ( KeyCode.Space ) ) { 
            transform.position += Vector3.up * f;         
        }
        else if( Input.GetKey ( KeyCode.LeftShift ) ) { 
            transform.position -= Vector3.up * f; 
        }
    }
}
