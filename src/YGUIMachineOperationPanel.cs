/*
 * Shows a signed strength value as an image fill, starting empty and using the value's magnitude.
 */
using UnityEngine;
using UnityEngine.UI;

public class YGUIMachineOperationPanel : MonoBehaviour
{
    public Image StrengthBar;
    
    void Start()
    {
        StrengthBar.fillAmount = 0;
    }

    public void SetFillAmount(float amount)
    {
        StrengthBar.fillAmount = Mathf.Abs(amount);
    }
}
