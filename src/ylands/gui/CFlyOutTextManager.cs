/*
 * A singleton that shows fly-out texts from a pool. Each text either follows a player (the local
 * player when none is given) or rises from a world position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands.gui
{
	public class CFlyOutTextManager : CSingleton<CFlyOutTextManager>
	{
		public GameObject m_TextPrefab;

		List<CFlyOutText> m_PooledTexts = new List<CFlyOutText>();
		
		void Start()
		{
			this.SingletonInit(this, true ,true);
		}

		void OnDestroy()
		{
			this.SingletonDestroy();
		}

        public void ShowTextPlayer(string text, Color color, Player plr = null)
        {
			CFlyOutText dispText = GetUnusedOrNewText();
            if(plr == null)
            {
                plr = g.Player;
            }
		    dispText.InitActorText(text, plr, color);
        }

        public void ShowText(string text, Color color, Vector3 initPos)
        {
            CFlyOutText dispText = GetUnusedOrNewText();
            dispText.InitText(text, initPos, color);
        }

		/// <summary>
		/// Returns the first pooled text whose object is inactive, which happens once its fade has
		/// finished. Otherwise it creates a new one from the prefab and adds it to the pool, so the
		/// pool can only grow.
		/// </summary>
		CFlyOutText GetUnusedOrNewText()
		{
			foreach(CFlyOutText pooledTxt in m_PooledTexts)
			{
				if(!pooledTxt.gameObject.activeInHierarchy)
				{
					return pooledTxt;
				}
			}
            GameObject go = Instantiate(m_TextPrefab);
            CFlyOutText gg = go.GetComponent<CFlyOutText>();
            m_PooledTexts.Add(gg);
			return gg;
		}
	}
}
