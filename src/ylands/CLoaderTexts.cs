/*
 * Hands out loader texts in a shuffled order, rebuilding the list whenever the loaded language
 * differs from the one it was built for. GetNextRandomString checks the language, rebuilds and
 * reshuffles if needed, then steps a wrapping index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ylands {
    // The texts appearing in the loaders
    public class CLoaderTexts : CSingleton<CLoaderTexts> {
        private List<string> m_ShuffledList;
        private int m_Idx;
        List<List<string>> m_TextsList = new List<List<string>>();
        /// <summary>
        /// Empty at start, so the first GetNextRandomString builds the list.
        /// </summary>
        private string m_StoreListsLanguageCode = string.Empty;

        private void Awake() {
            SingletonInit(this, true, true);
        }

        private void OnDestroy() {
            SingletonDestroy();
        }

        void InitTexts() {
            if (StoreLists()) {
                m_StoreListsLanguageCode = LanguageManager.Instance.LoadedLanguage;
                m_ShuffledList = m_TextsList[UnityEngine.Random.Range(0, m_TextsList.Count)];
                RandomizeList(ref m_ShuffledList);
            }
        }

        bool StoreLists() {
            m_TextsList.Clear();

            List<string> texts = new List<string>();
            // Collects twelve lookups, loading.randomText1 to loading.randomText12, whatever each
            // returns.
            for (int i = 1; i <= 12; i++) {
                texts.Add(LanguageManager.Instance.GetTextValue("loading.randomText" + i, false));
            }
            if (texts.Count > 0) {
                m_TextsList.Add(texts);
            }
            return m_TextsList.Count > 0;
        }

        void RandomizeList(ref List<string> stringList) {
            string[] array = stringList.ToArray();
            var rnd = new System.Random();
            // Ordering by a random key per element shuffles the copy; the caller's list reference
            // is replaced.
            array = array.OrderBy(x => rnd.Next()).ToArray();
            stringList = array.ToList();
        }

        void EnsureProperListInited() {
            if (!m_StoreListsLanguageCode.Equals(LanguageManager.Instance.LoadedLanguage)) {
                InitTexts();
            }
        }

        public string GetNextRandomString() {
            EnsureProperListInited();

            // Advanced before use and kept across rebuilds, so with twelve texts the first
            // returned is index 1, and index 11 wraps to 0.
            m_Idx++;
            m_Idx %= m_ShuffledList.Count;

            return m_ShuffledList[m_Idx];
        }
    }
}
