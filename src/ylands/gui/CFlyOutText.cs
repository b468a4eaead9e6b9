/*
 * Floating text that rises from a player's head or from a fixed world point, turns to face the
 * active camera, fades out and then deactivates itself so it can be reused. Each Init method sets
 * the anchor and color and restarts the coroutines. ShowCor handles the timing and the fade.
 * PositionCor moves the object every frame until Disable stops both coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class CFlyOutText : MonoBehaviour
	{
		public Text m_Text;

		private Color m_TextBaseColor;
		private Color m_TextBaseColorClear;

		private float m_ShowDur = 2f;

		private Player m_LinkedToPlayer;
		private Vector3 m_Position;

		public void InitActorText(string text, Player player, Color color)
		{
			m_LinkedToPlayer = player;
			Init(text, color);
		}

		public void InitText(string text, Vector3 pos, Color color)
		{
			m_LinkedToPlayer = null;
			m_Position = pos;
			Init(text, color);
		}

		public void Init(string text, Color color)
		{
            gameObject.SetActive(true);
            m_Text.text = text;
			m_TextBaseColor = color;
			m_Text.color = m_TextBaseColor;
			m_TextBaseColorClear = m_TextBaseColor;
			m_TextBaseColorClear.a = 0f;
            // Stopping the old coroutines lets a reused instance start over, so a timer left from
            // its earlier use cannot disable it part way through.
            StopAllCoroutines();
			StartCoroutine(ShowCor());
		}

		IEnumerator ShowCor()
		{
			float fadeInDur = 1.25f;
			float fadeOutDur = 1;
            StartCoroutine(PositionCor());
			m_Text.color = m_TextBaseColor;
			// Sets alpha back to full at once, because an earlier use may have left the text faded
			// to zero.
			m_Text.CrossFadeAlpha(1f, 0f, true);
			yield return YieldersUtil.WaitForSeconds(m_ShowDur - fadeInDur - fadeOutDur);
			m_Text.CrossFadeAlpha(0f, fadeOutDur, true);
			yield return YieldersUtil.WaitForSeconds(fadeOutDur);
			Disable();
		}

        IEnumerator PositionCor()
        {
            float posDelta = 0;
            Transform plrtTr = null;
            float plrtInitYDelta = 0f;

            if (m_LinkedToPlayer != null)
            {
                plrtTr = m_LinkedToPlayer.Transform;
                // The height from the player's root to the head, plus 0.35, is measured once. The
                // text then keeps that offset above the player as they move, adding the rise from
                // posDelta.
                plrtInitYDelta = m_LinkedToPlayer.Script.AnchorHead.position.y - plrtTr.position.y;
                plrtInitYDelta += 0.35f;
            }

            while(true)
            {
                posDelta += (Time.deltaTime * 0.65f);

                if (m_LinkedToPlayer != null)
                {
                    transform.position = new Vector3(plrtTr.position.x, plrtTr.position.y + plrtInitYDelta + posDelta, plrtTr.position.z);
                }
                else
                {
					transform.position = m_Position + Vector3.up * posDelta;
				}
				transform.rotation = g.CameraMgr.activeCameraTr.rotation;
                yield return null;
            }
        }

		public void Disable()
		{
			StopAllCoroutines();
            gameObject.SetActive(false);
		}
	}
}
