/*
 * Shows the scenario start screen over a screen-sized copy of its image, with a blinking text.
 * Opening the panel starts one coroutine that waits for any key or gamepad face button and another
 * that loops the blink. On input, the description object is shown and the panel manager goes back.
 * When the panel closes, the started-playing event fires. The cropped texture is created on the
 * first open, reused afterwards and destroyed with the component.
 */
using UnityEngine;
using UnityEngine.UI;


namespace ylands.gui
{
    public class YGUIPanelScenarioStartScreen : CGUIPanel
    {
        public Text m_Text;
        public GameObject m_DescGO;
        public RawImage m_Image;

        Texture2D m_TextureInstance;

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);
            if (open)
            {
                if (!m_TextureInstance)
                {
                    // The copy is made only once, and OnDestroy releases it. The original texture
                    // is replaced on the RawImage but is not modified.
                    var tex = (Texture2D)m_Image.texture;

                    m_TextureInstance = TextureUtil.CropTextureCopy(tex, Screen.width, Screen.height);
                    m_Image.texture = m_TextureInstance;
                }
                StartCoroutine(EvaluateAnyInput());
                StartCoroutine(BlinkText());
            }
            else
            {
                // Closing the screen is what signals that play has started.
                g.OnStartedPlaying.Invoke();
            }
        }

        System.Collections.IEnumerator EvaluateAnyInput()
        {
            // Waiting half a second keeps a press made right at opening from dismissing the
            // screen.
            yield return YieldersUtil.WaitForSeconds(0.5f);
            while (true)
            {
                if (Input.anyKeyDown
                    || GamepadInput.GamePad.GetButtonDown(GamepadInput.GamePad.Button.A, GamepadInput.GamePad.Index.Any)
                    || GamepadInput.GamePad.GetButtonDown(GamepadInput.GamePad.Button.B, GamepadInput.GamePad.Index.Any)
                    || GamepadInput.GamePad.GetButtonDown(GamepadInput.GamePad.Button.X, GamepadInput.GamePad.Index.Any)
                    || GamepadInput.GamePad.GetButtonDown(GamepadInput.GamePad.Button.Y, GamepadInput.GamePad.Index.Any))
                {
                    ShowDesc();
                    g.PanelManager.GoBackInPanelSuccession();
                    yield break;
                }
                yield return null;
            }
        }

        void OnDestroy()
        {
            if (m_TextureInstance)
            {
                Destroy(m_TextureInstance);
            }
        }

        void ShowDesc()
        {
            m_DescGO.SetActive(true);
        }

        System.Collections.IEnumerator BlinkText()
        {
            // Alpha first jumps straight to full. Each cycle then fades to 0.25 over 1 s and waits
            // 1.25 s, so it holds for 0.25 s. It then fades back over 1 s and waits 1.5 s, so it
            // holds for 0.5 s, which makes one cycle 2.75 s.
            m_Text.CrossFadeAlpha(1.0f, 0.0f, true);
            while (true)
            {
                m_Text.CrossFadeAlpha(0.25f, 1.0f, true);

                yield return YieldersUtil.WaitForSeconds(1.25f);

                m_Text.CrossFadeAlpha(1.0f, 1.0f, true);

                yield return YieldersUtil.WaitForSeconds(1.5f);
            }
        }
    }
}
