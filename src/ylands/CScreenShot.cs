/*
 * Takes screenshots on F12 and saves them under a folder named after the month in the user's
 * Documents, and can capture a scenario icon. A coroutine started in Start polls the keys every
 * frame. Shift+F12 captures a 640×360 scenario icon, Ctrl+F12 starts a 4× supersampled capture,
 * and any F12 press without Ctrl writes a normal capture. The supersampled path is a frame
 * countdown: TakeScreenshotSuperSampled raises the LOD bias, turns off FXAA, freezes time and
 * enables the component, and Update then captures and later restores the saved settings. When a
 * chat instance exists, each file capture reports its file name there.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ylands
{
    public class CScreenShot : CSingleton<CScreenShot>
    {
        /// <summary>
        /// FXAA on the camera being captured; it is turned off for the supersampled shot and turned
        /// back on when the countdown ends.
        /// </summary>
        private FXAA m_CamAA;
        private string m_SavePath = string.Empty;

        // Update
        private int m_FramesCD = -1;

        void Awake()
        {
            // DateTime.Today formatted with "MMMM yyyy" gives one folder per month, named with the
            // current culture's month name.
            m_SavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) +
                Path.DirectorySeparatorChar + "Ylands/Screenshots/" + DateTime.Today.ToString("MMMM yyyy");
            EnsurePathExists();
        }

        void Start()
        {
            SingletonInit(this, true, true);
            StartCoroutine(KeyPressCheck());
            // Update only drives the supersampled countdown, so the component stays disabled until
            // a capture turns it on; the key polling keeps running in the coroutine while the
            // component is disabled.
            enabled = false;
        }

        void OnDestroy()
        {
            SingletonDestroy();
        }

        private IEnumerator KeyPressCheck()
        {
            while (true)
            {
                // Yields first, so the keys are read once per frame.
                yield return null;

                if (Input.GetKeyDown(KeyCode.F12))
                {
                    if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    {
                        TakeScenarioScreenshot();
                    }
                    if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
                    {
                        TakeScreenshotSuperSampled();
                    }
                    else
                    {
                        TakeScreenshot();
                    }
                }
            }
        }

        private void EnsurePathExists()
        {
            if (!Directory.Exists(m_SavePath))
            {
                Directory.CreateDirectory(m_SavePath);
            }
        }

        /// <summary>
        /// LOD bias in effect before the supersampled shot, put back when the countdown reaches
        /// -10.
        /// </summary>
        private float m_OrigBias = 1.0f;

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        void Update()
        {
            // Trace after TakeScreenshotSuperSampled sets 20: the 20th Update brings the counter
            // to 0 and takes the shot, and ten frames later it reaches -10 and the settings are
            // restored. Update still runs while Time.timeScale is 0, because only scaled time
            // stops.
            m_FramesCD--;
            if (m_FramesCD == 0)
            {
                _TakeScreenshotSuperSampled();
            }
            if (m_FramesCD == -10)
            {
                Time.timeScale = 1.0f;
                QualitySettings.lodBias = m_OrigBias;
                enabled = false;
                if (m_CamAA)
                {
                    m_CamAA.enabled = true;
                }
            }
        }

        public void TakeScenarioScreenshot()
        {
            StartCoroutine(TakeScenarioScreenshotCoro());
        }

        /// <summary>
        /// Works only in the scenario editor or a debug session; otherwise it ends after one frame
        /// without capturing.
        /// </summary>
        public IEnumerator TakeScenarioScreenshotCoro()
        {
            if (!g.IsScenarioEditorMode && !g.GameState.Settings.mDebugSession)
            {
                yield return null;
                yield break;
            }

            // Lets the current frame finish before the camera is rendered again into the texture.
            yield return YieldersUtil.EndOfFrame;

            int resWidth = Screen.width;
            int resHeight = Screen.height;

            RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
            Camera activeCamera = g.Camera;
            // The camera renders into rt instead of the screen, and rt is made active because
            // ReadPixels copies from the active render target; both are reset to null afterwards
            // so rendering goes back to the screen.
            activeCamera.targetTexture = rt;
            Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
            activeCamera.Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
            activeCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(rt);
            // Crops the capture to a 16:9 area and scales it to 640×360 before it is encoded.
            TextureUtil.CropTexture(screenShot, 16, 9);
            TextureUtil.ScaleTexture(screenShot, 640, 360, true);
            
            byte[] bytes = screenShot.EncodeToPNG();

            ScenarioSettings scenarioSettings = g.GameState.Scenario;
            ScenarioSaveData scenarioSaveData = g.Saves.GetScenarioSaveData(scenarioSettings);

            // update icon (internal and save data)
            scenarioSettings.mIcon = screenShot;
            // The same capture becomes both the in-memory icon texture and the PNG bytes kept in
            // the scenario's save data.
            scenarioSaveData.IconPngBytes = bytes.MakeSegment();

            if (CSingleton<CChat>.Instance != null)
            {
                CSingleton<CChat>.Instance.AddChatEntry(CChat.SystemMessage(
                    LanguageManager.Instance.GetTextValue("general.message.scenario_icon_updated")));
            }
        }

        public void TakeScreenshotSuperSampled()
        {
            EnsurePathExists();
            // Records the bias only when no countdown is running; during one, lodBias already
            // holds 10, and saving that would lose the real value.
            if (!enabled)
            {
                m_OrigBias = QualitySettings.lodBias;
            }
            QualitySettings.lodBias = 10.0f;
            // Starts the countdown that Update follows; a repeated request starts it again at 20.
            m_FramesCD = 20;
            if (CSingleton<CCameraManager>.Instance)
            {
                m_CamAA = CSingleton<CCameraManager>.Instance.activeCamera.GetComponent<FXAA>();
            }
            else
            {
                m_CamAA = Camera.main.gameObject.GetComponent<FXAA>();
            }
            if (m_CamAA)
            {
                m_CamAA.enabled = false;
            }
            enabled = true;
            // Freezes scaled time so the scene does not move between this call and the capture 20
            // frames later.
            Time.timeScale = 0.0f;
        }

        public void _TakeScreenshotSuperSampled()
        {
            // "HH" is a 24-hour clock, so a morning shot and an evening shot get different
            // names.
            string fileName = "Ylands_4x_" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".png";
            // The last argument is the supersize factor, so the file has four times the screen
            // resolution in each dimension.
            Application.CaptureScreenshot(m_SavePath + "/" + fileName, 4);

            if (CSingleton<CChat>.Instance != null)
            {
                CSingleton<CChat>.Instance.AddChatEntry(CChat.SystemMessage(
                    "Documents/Ylands:(4x) " + fileName));
            }
        }

        public void TakeScreenshot()
        {
            // Names carry the time to the second, so two captures stay apart unless they are taken
            // within the same second.
            StartCoroutine(ScreenshotEncode("Ylands_" + DateTime.Now.ToString("yyMMdd_HHmmss")));
        }

        private IEnumerator ScreenshotEncode(string name = "ScreenShot", string path = "", bool logCreated = true)
        {
            if (!string.IsNullOrEmpty(path) && path[path.Length - 1] != '/')
            {
                path += "/";
            }

            yield return YieldersUtil.EndOfFrame;
            Application.CaptureScreenshot(m_SavePath + "/" + name + ".png", 1);
            if (CSingleton<CChat>.Instance != null)
            {
                CSingleton<CChat>.Instance.AddChatEntry(CChat.SystemMessage("Documents/Ylands: " + name + ".png"));
            }

            string fullName = m_SavePath + "/" + name + ".png";
            if (logCreated)
            {
                Debug.Log(fullName);
            }
        }

        /// <summary>
        /// Reads the frame buffer itself and writes the PNG directly, optionally cropped to a
        /// centred square.
        /// </summary>
        private IEnumerator ScreenshotEncodeSpec(string name = "ScreenShot", int sizeX = 0, int sizeY = 0, string path = "", bool squareCrop = false, bool logCreated = true)
        {
            if (!string.IsNullOrEmpty(path) && path[path.Length - 1] != '/')
            {
                path += "/";
            }

            yield return YieldersUtil.EndOfFrame;

            // Convert the frame buffer to a OGL Texture2D
            Texture2D texture = null;

            if (squareCrop)
            {
                // Landscape example: at 1920×1080 it reads a 1080×1080 square starting at x = 960
                // - 540 = 420; in portrait the same centring is applied on y, with x at 0.
                if (Screen.width >= Screen.height)
                {
                    texture = new Texture2D(Screen.height, Screen.height, TextureFormat.ARGB32, false);
                    texture.ReadPixels(new Rect(Screen.width / 2 - (Screen.height / 2), 0, Screen.height, Screen.height), 0, 0);
                }
                else
                {
                    texture = new Texture2D(Screen.width, Screen.width, TextureFormat.ARGB32, false);
                    texture.ReadPixels(new Rect(Screen.width / 2 - (Screen.width / 2), Screen.height / 2 - (Screen.width / 2), Screen.width, Screen.width), 0, 0);
                }
            }
            else
            {
                texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
                texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            }

            // Apply uploads the read pixels; the extra yield moves the encoding and file writing
            // to the next frame.
            texture.Apply();
            yield return null;

            EnsurePathExists();

            byte[] bytes = texture.EncodeToPNG();
            string fullName = m_SavePath + "/" + name + ".png";
            // The PNG is written under m_SavePath, and the texture is destroyed once its bytes
            // have been written.
            File.WriteAllBytes(fullName, bytes);
            DestroyObject(texture);
            if (CSingleton<CChat>.Instance != null)
            {
                CSingleton<CChat>.Instance.AddChatEntry(CChat.SystemMessage("Documents/Ylands: " + name + ".png"));
            }
            if (logCreated)
            {
                Debug.Log(fullName);
            }
        }
    }
}
