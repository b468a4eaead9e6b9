using System;

using UnityEngine;
using UnityEngine.UI;

using ylands.gui;
using ylands.mp;

namespace ylands.scripts
{
    /// <summary>
    /// Script used to trigger second part of LOADING phase in empty scene
    /// </summary>
    public class CEmptySceneGuidePost : MonoBehaviour
    {
        public RawImage m_RawImage;

        private void Awake()
        {
            // A GC.Collect in the empty loading scene frees garbage from the previous scene before
            // the server starts loading.
            GC.Collect();

            m_RawImage.texture = YGUILoadingScreen.LoadingTexture;

            CommonLogic.StartServer();
        }
    }
}
