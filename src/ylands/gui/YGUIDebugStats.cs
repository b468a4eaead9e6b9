/*
 * A debug panel with five fill bars and value labels for the local player's health, hunger,
 * hypothermia, overheat and suffocation. While the component is enabled, a coroutine refreshes
 * them every 0.25 s. Disabling stops the coroutine, so enabling again starts a new one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIDebugStats : MonoBehaviour
    {
        public Image m_SliderImageHunger;
        public Text m_ValTextHunger;
        public Image m_SliderImageHealth;
        public Text m_ValTextHealth;
        public Image m_SliderImageCold;
        public Text m_ValTextCold;
        public Image m_SliderImageWarmth;
        public Text m_ValTextWarmth;
        public Image m_SliderImageOxygen;
        public Text m_ValTextOxygen;

        void OnEnable()
        {
            StartCoroutine(UpdateCor());
        }

        void OnDisable()
        {
             StopAllCoroutines();
        }

        IEnumerator UpdateCor()
        {
            while(true)
            {
                // Waits before the first read, so the values first appear 0.25 s after the panel
                // is enabled.
                yield return YieldersUtil.WaitForSeconds(0.25f);

                StatisticValue hpVal = g.Player.GetStateValue(YUnitState.BODY_HP);
                // The fill is current divided by max, so 45 of 60 gives 0.75. The label truncates
                // current to an integer but prints max unchanged, so 45.8 of 60 reads 45 / 60.
                m_SliderImageHealth.fillAmount = hpVal.Current /hpVal.Max;
                m_ValTextHealth.text = ((int)hpVal.Current) + " / " + hpVal.Max;

                StatisticValue hungerVal = g.Player.GetStateValue(YUnitState.HUNGER);
                m_SliderImageHunger.fillAmount = hungerVal.Current / hungerVal.Max;
                m_ValTextHunger.text = ((int)hungerVal.Current) + " / " + hungerVal.Max;

                StatisticValue coldVal = g.Player.GetStateValue(YUnitState.HYPOTHERMIA);
                m_SliderImageCold.fillAmount = coldVal.Current / coldVal.Max;
                m_ValTextCold.text = ((int)coldVal.Current) + " / " + coldVal.Max;

                StatisticValue warmthVal = g.Player.GetStateValue(YUnitState.OVERHEAT);
                m_SliderImageWarmth.fillAmount = warmthVal.Current / warmthVal.Max;
                m_ValTextWarmth.text = ((int)warmthVal.Current) + " / " + warmthVal.Max;

                StatisticValue oxygenVal = g.Player.GetStateValue(YUnitState.SUFFOCATION);
                m_SliderImageOxygen.fillAmount = oxygenVal.Current / oxygenVal.Max;
                m_ValTextOxygen.text = ((int)oxygenVal.Current) + " / " + oxygenVal.Max;
            }
        }
    }
}
