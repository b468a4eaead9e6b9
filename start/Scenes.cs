// The game's scenes, built in code in build order: the preloader (scene 0), the main menu, the play scene and the
// empty loading scene, each with its entry object and the objects that the game's code finds by name or type.
using Base.Assets;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ylands;
using ylands.gui;
using ylands.scripts;

namespace Start
{
    public static partial class Program
    {
        // The names are those the game loads (CScene.ExitMode names the main menu and the empty scene).
        static partial void RegisterScenes()
        {
            SceneManager.RegisterScene(FirstScene, BuildPreloader);
            SceneManager.RegisterScene("Starter", BuildStarter);
            SceneManager.RegisterScene("Ylands", BuildYlands);
            SceneManager.RegisterScene("EmptyScene", BuildEmptyScene);
        }

        // Scene 0: the preloader with its message box, progress texts and background; the main menu comes next.
        public static void BuildPreloader()
        {
            Transform canvas = new GameObject("Canvas", typeof(Canvas)).transform;
            var preloader = new GameObject("Preloader").AddComponent<Preloader>();
            preloader.NextScene = "Starter";
            preloader.UpdateTexts = new[] { Ui<Text>(canvas, "Update1"), Ui<Text>(canvas, "Update2"), Ui<Text>(canvas, "Update3"), Ui<Text>(canvas, "Update4") };
            preloader.m_InteractiveGOs = new GameObject[0];
            preloader.m_DelayedParticles = new GameObject[0];
            preloader.ProgressText = Ui<Text>(canvas, "ProgressText");
            preloader.InfoTextGo = Ui<Text>(canvas, "InfoText").gameObject;
            preloader.m_ProgressbarImg = Ui<Image>(canvas, "Progressbar");
            preloader.m_BlackOverlayCG = Ui<CanvasGroup>(canvas, "BlackOverlay");
            preloader.m_BlackOverlayCG.gameObject.SetActive(false);
            preloader.m_BackgroundImage = Ui<RawImage>(canvas, "Background");
            preloader.MessageBox = MessageBox(canvas);
            BuildPreloaderMusic(BuildMasterMixer());
        }

        // Scene 0's music (it keeps itself until the play scene): its track plays from the start, through the mixer's music
        // group; once it has ended in the main menu it hands over to the menu's music player.
        public static void BuildPreloaderMusic(AudioMixerGroup musicGroup)
        {
            var music = new GameObject("PreloaderMusic").AddComponent<AudioSource>();
            music.outputAudioMixerGroup = musicGroup;
            music.clip = Resources.Load<AudioClip>("Music/Preloader");
            music.gameObject.AddComponent<CPreloaderMusic>();
            music.Play();
        }

        // The scene's master mixer (a prefab; every scene's plays through the one mixer asset). Returns the asset's music group,
        // which its Awake takes when the scene has been built, for the scene's music.
        public static AudioMixerGroup BuildMasterMixer()
        {
            var mixer = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/MasterMixer"));
            mixer.name = "MasterMixer";
            return mixer.GetComponent<CMasterMixer>().MasterMixer.FindMatchingGroups("Music")[0];
        }

        // The main menu: the object named SceneManager with CStarterScene and its canvas of panels (a prefab), the loading overlay,
        // the control hints, the sound effects manager, its backdrop islands, sounds and camera, the event system it finds, and its
        // music player (a day or night track by the backdrop sky's sun, through the mixer's music group; the preloader's music starts it).
        public static void BuildStarter()
        {
            AudioMixerGroup musicGroup = BuildMasterMixer();
            var starter = Object.Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Main Menu")).GetComponent<CStarterScene>();
            starter.name = "SceneManager";
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Loading Overlay"));
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Control Hint"));
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/Essentials/SFXManager"));
            starter._genericMessageBox = MessageBox(Ui<Canvas>(starter.transform, "MessageBoxCanvas").transform); // its own canvas: shown while the menu's is hidden
            starter.m_Camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            starter.m_MainCamAnimator = starter.m_Camera.gameObject.AddComponent<Animator>();
            starter.m_Ylands = new[] { new GameObject("Yland 1"), new GameObject("Yland 2"), new GameObject("Yland 3"), new GameObject("Yland 4"), new GameObject("Yland 5") };
            starter.m_Audio = new GameObject("Audio");
            starter.m_DolphinsAudio = Ui<AudioSource>(starter.m_Audio.transform, "Dolphins");
            starter.m_BirdsAudio = Ui<AudioSource>(starter.m_Audio.transform, "Birds");
            var music = new GameObject("MusicPlayer").AddComponent<CStarterSceneMusic>();
            music.enabled = false; // until the preloader's music has ended
            music.gameObject.AddComponent<AudioSource>().outputAudioMixerGroup = musicGroup;
            music.m_SunLight = starter.transform.Find("Sky/SilverLiningSunLight").GetComponent<Light>();
            music.m_DayMusicPath = new[] { "Ysland D1m5", "Ysland D2m5", "Ysland D3m5" };
            music.m_NightMusicPath = new[] { "Ysland N1m5" };
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        }

        // The play scene: StartUp and the scene objects that it and the world engine find by name or type (the game's
        // canvas of HUD and panels with its loading screen, a prefab; the debug panels, the control hints and the change-log panel; the loading overlay; the sky; the sound sources that
        // the sounds and ambient loops are copied from; the terrain test switches; the music player, after StartUp, whose start of play resets
        // the handlers that the player joins, playing through the mixer's music group). Each load builds them all anew: the last play's went with its scene.
        public static void BuildYlands()
        {
            AudioMixerGroup musicGroup = BuildMasterMixer();
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Game Canvas")).name = "YGUICanvas";
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Debug Panels"));
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Control Hint"));
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/GUI/ChangeLog Panel"));
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Loading Overlay"));
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/Sky/SilverLiningPrefab")).name = "SilverLiningPrefab";
            new GameObject("InfiniteUnterwaterGeom");
            new GameObject("InfiniteOcean");
            new GameObject("Level_Dynamic");
            new GameObject("Directional light").AddComponent<Light>();
            var audio = new GameObject("Audio");
            new GameObject("DefaultEntSoundSource", typeof(AudioSource)).transform.SetParent(audio.transform, false);
            new GameObject("DefaultEnviroAmbSoundSource", typeof(AudioSource)).transform.SetParent(audio.transform, false);
            var reflection = new GameObject("WaterReflection (Advanced)");
            new GameObject("Tile", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(reflection.transform, false);
            new GameObject("WaterManager", typeof(WaterSimulationTime)).AddComponent<WaterManager>().enabled = false; // the sea and its clock, which it reads every frame to the scene's end
            new GameObject("UiTerraformingGizmosDisplay").AddComponent<UiTerraformingGizmosDisplay>();
            new GameObject("StartUp").AddComponent<StartUp>();
            new GameObject("TestingTerrain").AddComponent<CTestingTerrain>(); // the terrain test switches (all off) and /logmem's memory log
            var music = new GameObject("Music").AddComponent<AudioSource>();
            music.outputAudioMixerGroup = musicGroup;
            music.gameObject.AddComponent<CMusicManager>();
            new GameObject("CameraParameters").AddComponent<CCameraParameters>(); // the scene's camera options (the editors' free camera)
        }

        // The empty scene between two play sessions: its guide post starts the server.
        public static void BuildEmptyScene()
        {
            Transform canvas = new GameObject("Canvas", typeof(Canvas)).transform;
            var guidePost = new GameObject("GuidePost").AddComponent<CEmptySceneGuidePost>();
            guidePost.m_RawImage = Ui<RawImage>(canvas, "Loading");
        }

        static UiOkMessageBox MessageBox(Transform canvas)
        {
            var box = Ui<Image>(canvas, "MessageBox");
            box.gameObject.SetActive(false);
            var messageBox = box.gameObject.AddComponent<UiOkMessageBox>();
            messageBox._title = Ui<Text>(box.transform, "Title");
            messageBox._message = Ui<Text>(box.transform, "Message");
            messageBox._button = Ui<Button>(box.transform, "Button");
            messageBox._buttonText = Ui<Text>(messageBox._button.transform, "Text");
            return messageBox;
        }

        static T Ui<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
    }
}
