/*
 * Sets up the camera manager much as the game's startup does, then checks the switch from the
 * third-person camera to the free camera and back. The test builds a game state and a host play
 * mode and adds the shipped resources folder. It runs the config initialisers through reflection
 * when they have not run yet, then makes a HUD canvas. Finally it instantiates the three camera
 * prefabs under a StartUp object and wakes CCameraManager by hand. The finally block undoes each
 * global it touched.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;
using YGUICanvas = ylands.gui.YGUICanvas;
using ylands.scripts;
using Object = UnityEngine.Object;

[Collection("Engine")]
public class CameraTests
{
    [Fact]
    public void FreeCameraTakesOverFromTheThirdPersonCameraAndHandsBackToIt()
    {
        // An empty array of yland centres gives a world without ylands.
        g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), new WorldData(new YlandSettings { mYlandCenters = new YlandCenter[0] }));
        CGameModeManager.SetMode(new HostGamePlayMode(null, null));
        // Saved so the finally block can put back this global callback, whatever the camera setup
        // assigns to it.
        var onPlayerChange = LocalCallbacks.OnPlayerChange;
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        var objects = new List<GameObject> { new GameObject("StartUp"), new GameObject("Character"), new GameObject("HUD") };
        try
        {
            // The settings and graphics quality that the game reads once at its start.
            if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
                typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            if (GfxQualityConfig.Current == null)
                typeof(GfxQualityConfig).GetMethod("RuntimeInitialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            // The HUD, whose reticle the third-person camera shows.
            objects[2].SetActive(false);
            // Registers the HUD canvas as the global instance; the finally block clears it again.
            YGUICanvas.Instance = objects[2].AddComponent<YGUICanvas>();
            // As StartUp adds them: the cameras' prefabs under its object, then the camera manager among the game systems.
            foreach (string camera in new[] { "3rdPersonCamera", "FPSCamera", "FreeCamera" })
                ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Essentials/" + camera))).transform.parent = objects[0].transform;
            var cameras = objects[0].AddComponent<CCameraManager>();
            ((IOrderlyInitialized)cameras).OIAwake();
            // Zelda is the type checked here as the third-person camera, following the Character
            // object.
            cameras.ActivateCameraType(CCameraManager.ECameraType.Zelda, objects[1].transform, true, true);
            Assert.True(cameras.ThirdPersonCam.enabled);

            // The free camera takes over; leaving it goes back to the camera it replaced, as leaving a machine does.
            cameras.ActivateCameraType(CCameraManager.ECameraType.Free, objects[1].transform);
            Assert.Equal(CCameraManager.ECameraType.Free, cameras.activeCameraType);
            Assert.True(cameras.FreeCam.enabled && cameras.FreeCam.GetComponent<Camera>().enabled);
            Assert.False(cameras.ThirdPersonCam.enabled || cameras.ThirdPersonCam.GetComponent<Camera>().enabled);

            // PreviousCamera holds the camera the free camera replaced, so activating its type
            // returns to third person.
            cameras.ActivateCameraType(cameras.PreviousCamera.GetCameraType(), objects[1].transform);
            Assert.Equal(CCameraManager.ECameraType.Zelda, cameras.activeCameraType);
            Assert.False(cameras.FreeCam.enabled);
            Assert.True(cameras.ThirdPersonCam.GetComponent<Camera>().enabled);
        }
        finally
        {
            // As StartUp's teardown does.
            var manager = objects[0].GetComponent<CCameraManager>();
            // The manager is null only if setup failed before it was added.
            if (manager != null)
                ((IOrderlyInitialized)manager).OIDestroy();
            foreach (var go in objects)
                Object.DestroyImmediate(go);
            LocalCallbacks.OnPlayerChange = onPlayerChange;
            YGUICanvas.Instance = null;
            Resources.Folders.Remove(DefinitionsTests.ShippedResources());
            CGameModeManager.SetMode(null);
            g.GameState = null;
        }
    }
}
