using UnityEngine;

namespace ylands
{
    /// <summary>
    /// The game window's size and mode; a change is kept in the player preferences under the
    /// keys the player reads its window from at start.
    /// </summary>
    public static class GameWindowManager
    {
        public static Resolution CurrentResolution
        {
            get
            {
                return new Resolution
                {
                    width = Screen.width,
                    height = Screen.height,
                    refreshRate = Screen.currentResolution.refreshRate
                };
            }
        }

        public static void ChangeAndSaveResolution(int width, int height, bool fullscreen)
        {
            Screen.SetResolution(width, height, fullscreen);
            PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", fullscreen ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
