/*
 * Destroys its game object on wake when it is marked for mobile devices but the player is neither
 * iPhone nor Android; objects marked COMPUTER are never removed here.
 */
using UnityEngine;

public class CDeviceSpecificObj : MonoBehaviour
{
    public enum EDeviceType
    {
        MOBILE_DEVICE = 0,
        COMPUTER,
    }

    public EDeviceType m_ShowOn;

    private void Awake()
    {
        if (m_ShowOn == EDeviceType.MOBILE_DEVICE
            && Application.platform != RuntimePlatform.IPhonePlayer
            && Application.platform != RuntimePlatform.Android)
            Destroy(gameObject);
    }
}
