/*
 * Flips the Animator's "fadeIn" bool each time ToggleFadeIn runs.
 */
using UnityEngine;

public class EMUI_Animations : MonoBehaviour
{
    public void ToggleFadeIn()
    {
        Animator anim = GetComponent<Animator>();
        bool isFadeIn = !anim.GetBool("fadeIn");
        anim.SetBool("fadeIn", isFadeIn);
    }
}
