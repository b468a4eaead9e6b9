/*
 * Moves and turns the attached object each frame from input while the cursor is locked, and lets
 * the R key toggle that lock. Axis and key input is scaled by a sensitivity and Time.deltaTime, so
 * the speeds are per second rather than per frame. Rotation builds up in a stored angle vector
 * instead of being read back from the transform.
 */
using UnityEngine;

public class FreeCamMovement : MonoBehaviour
{
    /// <summary>
    /// Holds the built-up Euler angles written to the transform. It starts at zero, so the first
    /// locked frame replaces the object's starting rotation.
    /// </summary>
    Vector3 NewCamRot;

    public float MoveSensitivityX = 100f;
    public float MoveSensitivityZ = 100f;

    public float RotSensitivityX = 100f;
    public float RotSensitivityY = 100f;

    public float AscendSensitivity = 10f;

    float CamMoveX;
    float CamMoveZ;

    float CamRotX;
    float CamRotY;

    bool currentLock;

    void Awake()
    {
        Cursor.lockState = CursorLockMode.Locked;
        currentLock = true;
    }

    void Update()
    {
        if (currentLock)
        {
            CamMoveX = Input.GetAxis("TestHorizontal") * MoveSensitivityX * Time.deltaTime;
            CamMoveZ = Input.GetAxis("TestVertical") * MoveSensitivityZ * Time.deltaTime;

            // Forward and right still reflect last frame's rotation, because the rotation is only
            // updated further down.
            transform.position += transform.forward * CamMoveZ;
            transform.position += transform.right * CamMoveX;

            CamRotX = Input.GetAxis("Mouse X") * RotSensitivityX * Time.deltaTime;
            CamRotY = Input.GetAxis("Mouse Y") * RotSensitivityY * Time.deltaTime;

            NewCamRot.y += CamRotX;
            // Mouse Y is subtracted so moving the mouse up lowers the x angle, which pitches the
            // view upward.
            NewCamRot.x -= CamRotY;
            transform.eulerAngles = NewCamRot;

            if (Input.GetKey(KeyCode.Q))
            {
                transform.position += transform.up * AscendSensitivity * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.E))
            {
                transform.position -= transform.up * AscendSensitivity * Time.deltaTime;
            }
        }

        // The else-if lets one R press flip the lock only once per frame. This runs after
        // movement, so the frame that unlocks still moves.
        if (Input.GetKeyDown(KeyCode.R) && currentLock)
        {
            Cursor.lockState = CursorLockMode.None;
            currentLock = false;
        }
        else if (Input.GetKeyDown(KeyCode.R) && !currentLock)
        {
            Cursor.lockState = CursorLockMode.Locked;
            currentLock = true;
        }



    }



}
