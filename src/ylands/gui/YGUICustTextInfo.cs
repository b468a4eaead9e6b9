using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using GamepadInput;

namespace ylands.gui
{
    public class YGUICustTextInfo : CSingleton<YGUICustTextInfo>
    {
        Text m_Text;

        /// <summary>
        /// As a coroutine, Start waits one second and then keeps the notice only when custom texts
        /// are in use.
        /// </summary>
        IEnumerator Start() {
            m_Text = GetComponent<Text>();
            base.SingletonInit(this,true,true);
            // The text stays hidden during the wait, and is set only after the component is
            // enabled again.
            m_Text.enabled = false;
            //wait one second and continue only if custom ylands texts are used
            yield return new WaitForSeconds(1f);
            if(!g.LangManager.AreCustomTexts) {
                gameObject.SetActive(false);
                yield break;
            }
            //set text last time because of the bug with Text component which 
            //did not show text sometimes. When set at the end then it works always.
            m_Text.enabled = true;
            ShowWarning();
        }

        void OnDestroy() {
            base.SingletonDestroy();
        }

        public void ShowWarning() {
            // Both messages are read through the language manager, so they follow the current
            // language.
            m_Text.text = LanguageManager.Instance.GetTextValue("general.messages.externalTextsUsed");
        }

        public void ShowLoading() {
            m_Text.text = LanguageManager.Instance.GetTextValue("general.messages.loadingExternalText");
        }
    }
}
