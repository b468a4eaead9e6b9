/*
 * Animates a loading sign over a row of static images. It lights a row of images one at a time,
 * then turns them off one at a time, and repeats. Run restarts the cycle at a given speed, and
 * Stop hides both rows.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ylands.gui
{
    public class YGUILoadingSign : MonoBehaviour
    {
        public GameObject m_Clock;
        public Image[] m_Images;
        public Image[] m_ImagesStatic;

        /// <summary>
        /// speed divides every step delay. Example: with 4 images and speed 2, each step waits
        /// 0.125 s and a full on-off cycle takes 1 s.
        /// </summary>
        public void Run(float speed = 1f)
        {
            StopAllCoroutines();
            StartCoroutine(Loop(speed));
        }

        public void Stop()
        {
            StopAllCoroutines();
            // m_ImagesStatic is indexed with m_Images' length here and in Loop, so it needs at
            // least that many entries.
            for (int i = 0; i < m_Images.Length ; i++)
            {
                m_Images[i].gameObject.SetActive(false);
                m_ImagesStatic[i].gameObject.SetActive(false);
            }
        }

        IEnumerator Loop(float speed)
        {
            for (int i = 0; i < m_Images.Length; i++)
            {
                m_Images[i].gameObject.SetActive(false);
                m_ImagesStatic[i].gameObject.SetActive(true);
            }

            while (true)
            {
                for (int i = 0; i < m_Images.Length; i++)
                {
                    m_Images[i].gameObject.SetActive(true);
                    yield return YieldersUtil.WaitForSeconds(0.25f / speed);
                    
                }
                for (int i = 0; i < m_Images.Length; i++)
                {
                    m_Images[i].gameObject.SetActive(false);
                    yield return YieldersUtil.WaitForSeconds(0.25f / speed);
                }
            }
        }
    }
}
