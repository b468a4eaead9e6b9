/*
 * A singleton text overlay showing frame rate, frame time, the build string, game time, land area,
 * ambient and body temperature, and rendering resolution. Toggle shows or hides the text and
 * restarts the update coroutine. That coroutine waits until a player exists, then rebuilds the
 * line every 0.25 s, or every 0.01 s when instant refresh is on. Values are colored with rich-text
 * tags. On Android and iOS, only the plain average frame rate comes before the game time.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIDebugInfoText : CSingleton<YGUIDebugInfoText>
    {
        private Text m_Text;
        private bool m_IsActive = true;
        private bool m_InstantRefreshEnabled = false;

        /// <summary>
        /// This static value is set elsewhere and appended as it is, so null or empty adds nothing.
        /// </summary>
        public static string m_LandAreaSqrKm;

        void Awake()
        {
            this.SingletonInit(this, true, true);
            m_Text = GetComponent<Text>();
            m_Text.text = string.Empty;
            // The overlay starts hidden. Toggle also stops any running coroutine, so the overlay
            // stays off until Toggle(true) is called.
            Toggle(false);
        }

        void OnDestroy()
        {
            this.SingletonDestroy();
        }

        public void EnableInstantRefresh(bool enable)
        {
            m_InstantRefreshEnabled = enable;
        }

        IEnumerator UpdateLoop()
        {
            StringBuilder stringB = new StringBuilder();

            // Polls until a player exists, because later steps read the player's position and body
            // temperature.
            while(g.Player == null)
            {
                yield return YieldersUtil.WaitForSeconds(0.25f);
            }

            string build = GameVersion.CurrentCompleteVersionString;
            string staticStringPart = build + " ";
            while(true)
            {
                yield return YieldersUtil.WaitForSeconds(m_InstantRefreshEnabled ? 0.01f : 0.25f);

                if(!m_IsActive)
                {
                    continue;
                }
                int fpsAverage = CSingleton<CFPSCounter>.Instance.fpsAverage;
                int lowestAverage = CSingleton<CFPSCounter>.Instance.fpsLowest;
                float frameMsSmooth = CSingleton<CFPSCounter>.Instance.frameMsSmoothed;
                // Clears the reused builder instead of creating a new one on every update.
                stringB.Length = 0;
                if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    stringB.Append(fpsAverage);
                }
                else
                {
                    // 35 fps or more is green, 26 to 34 is yellow and 25 or less is red. For
                    // example, 30 shows in yellow.
                    if(fpsAverage >= 35)
                    {
                        stringB.Append("<color=green>");
                    }
                    else if(fpsAverage > 25)
                    {
                        stringB.Append("<color=yellow>");
                    }
                    else
                    {
                        stringB.Append("<color=red>");
                    }
                    stringB.Append(fpsAverage);
                    stringB.Append("</color> (");

                    if(lowestAverage >= 35)
                    {
                        stringB.Append("<color=green>");
                    }
                    else if(lowestAverage > 25)
                    {
                        stringB.Append("<color=yellow>");
                    }
                    else
                    {
                        stringB.Append("<color=red>");
                    }
                    stringB.Append(lowestAverage);
                    stringB.Append("</color> )");

                    // Smoothed frame time with one decimal place, so 16.666 shows as 16.7ms.
                    stringB.AppendFormat(" {0:0.0}ms ", frameMsSmooth);

                    stringB.Append(staticStringPart);
                }

                // The time manager appends the formatted game time directly into the builder.
                CSingleton<CGameTimeManager>.Instance.GetGameTimeFormated(stringB);
                stringB.Append(m_LandAreaSqrKm);
                HeatSimulation.PlayerWaterPosition tmp;
                // The water-position out value is not used here.
                float temperature = g.World._heatSimulation.GetAmbientTemperature(g.Player.Position, g.Player, out tmp);
                stringB.Append(" ENV: ");
                // 20 °C or more is red, above 10 and below 20 is orange, and 10 or less is blue.
                if(temperature >= 20)
                {
                    stringB.Append("<color=red>");
                }
                else if(temperature > 10)
                {
                    stringB.Append("<color=orange>");
                }
                else
                {
                    stringB.Append("<color=blue>");
                }
                stringB.Append(" ").Append(temperature.ToString("F1")).Append("°C ");
                stringB.Append("</color> ");

                float bodyTemperature = g.Player.GetBodyTemperature();
                stringB.Append("BOD: ");
                // Values above 36 are red, 35.5 to 36 orange, and anything lower blue.
                if(bodyTemperature > 36)
                {
                    stringB.Append("<color=red>");
                }
                else if(bodyTemperature >= 35.5)
                {
                    stringB.Append("<color=orange>");
                }
                else
                {
                    stringB.Append("<color=blue>");
                }
                stringB.Append(" ").Append(bodyTemperature.ToString("F1")).Append("'C ");
                stringB.Append("</color>");

                // The rendering size is the screen size times the resolution scale, truncated. For
                // example, 1920x1080 at 0.75 gives 1440x810.
                float scaleVal = CvarBase<float, CvarGfxScreenResolutionScale>.Value;
                stringB.Append(" Rendering: ").Append((int)(Screen.width * scaleVal)).Append("x").Append((int)(Screen.height * scaleVal));
                m_Text.text = stringB.ToString();
            }
        }

        public void Toggle(bool enable)
        {
			// Stopping the coroutines first keeps repeated Toggle(true) calls from running two
			// update loops at once.
			StopAllCoroutines();
            m_IsActive = enable;
            m_Text.enabled = enable;
            if(enable)
            {
                StartCoroutine(UpdateLoop());
            }
        }
    }
}
