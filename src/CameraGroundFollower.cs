/*
 * Moves the attached object forward over terrain while a toggle key has it running. Each physics
 * step casts a ray straight down from above the object; where it hits something on Layer, the
 * target height becomes that point plus OffsetFromGround. Each frame, Update moves along the
 * flattened forward direction and eases the height toward that target. Other keys save the current
 * pose to PlayerPrefs or restore it. ToMoveWith, if set, is moved to the same position.
 */
using UnityEngine;

public class CameraGroundFollower : MonoBehaviour {

    public float ForwardSpeed = 10;
    public float UpSpeed = 10;

    Transform CTransform;

    public float OffsetFromGround = 3;

    public float DesiredY = 0;

    public LayerMask Layer;
    public bool IsRunning = false;
    public KeyCode Key = KeyCode.J;

    public KeyCode SaveOrientationKey = KeyCode.K;
    public KeyCode TeleportKey = KeyCode.L;

    void Start () {

        CTransform = transform;
    }

    public GameObject ToMoveWith;

    public void FixedUpdate()
    {
        if (IsRunning == false) return;
        RaycastHit h;
        // The ray starts 100 units above the object and is 999 long, so ground up to 100 above the
        // object is still found; on a miss DesiredY keeps its last value.
        if (Physics.Raycast( CTransform.position + new Vector3(0, 100, 0), Vector3.down , out h, 999, Layer ))
        {
            DesiredY = h.point.y + OffsetFromGround;
        }
    }

    void Update()
    {
 
        if (Input.GetKeyDown(SaveOrientationKey))
        {
            PlayerPrefs.SetFloat("RX", CTransform.rotation.eulerAngles.x);
            PlayerPrefs.SetFloat("RY", CTransform.rotation.eulerAngles.y);
            PlayerPrefs.SetFloat("RZ", CTransform.rotation.eulerAngles.z);
            PlayerPrefs.SetFloat("PX", CTransform.position.x);
            PlayerPrefs.SetFloat("PY", CTransform.position.y);
            PlayerPrefs.SetFloat("PZ", CTransform.position.z);
        }
        if (Input.GetKeyDown(Key))
        {
            IsRunning = !IsRunning;
            // Toggling either way resets pitch and roll and takes the saved yaw "RY", or the
            // current yaw if none was saved.
            CTransform.eulerAngles = new Vector3(0, PlayerPrefs.GetFloat("RY", CTransform.eulerAngles.y), 0);
        }
        if (Input.GetKeyDown(TeleportKey))
        {
            // With nothing saved, GetFloat returns 0 for each key, so the object goes to the
            // origin with zero rotation.
            CTransform.eulerAngles = new Vector3(PlayerPrefs.GetFloat("RX"), PlayerPrefs.GetFloat("RY"), PlayerPrefs.GetFloat("RZ"));
            CTransform.position = new Vector3(PlayerPrefs.GetFloat("PX"), PlayerPrefs.GetFloat("PY"), PlayerPrefs.GetFloat("PZ"));
        }
     

        if (IsRunning == false) return;
        CTransform.eulerAngles = new Vector3(0, CTransform.rotation.eulerAngles.y, 0);

        Vector3 Pos = CTransform.position;

        Pos += new Vector3(CTransform.forward.x, 0, CTransform.forward.z) * Time.deltaTime * ForwardSpeed;


        // A DesiredY of exactly 0 turns height easing off, including when the ground really sits
        // at minus OffsetFromGround.
        if (DesiredY != 0)
        {
            // Example: DesiredY 10, y 4, deltaTime 0.02, UpSpeed 10 gives 4 + 6 × 0.2 = 5.2.
            Pos.y += (DesiredY - Pos.y) * Time.deltaTime * UpSpeed;
        }

        CTransform.position = Pos;

        if (ToMoveWith != null)
        {
            ToMoveWith.transform.position = Pos;
        }
    }
}
