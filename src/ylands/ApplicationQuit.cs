/*
 * Keeps one persistent component that handles application quit: it is created before the first
 * scene loads, kept across scene loads, and also serves elsewhere as a coroutine host. Unless
 * PermitQuit is set, a quit outside the editor is cancelled and redirected to a scene exit or
 * Quitter. In the editor, shutdown work runs directly. OnQuit listeners fire through a dispatch
 * that logs their exceptions.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ylands
{
    public class ApplicationQuit : CSingleton<ApplicationQuit>
    {
        /// <summary>
        /// Starts with an empty handler, so invoking the event never hits null when nobody
        /// subscribed.
        /// </summary>
        public event System.Action OnQuit = () => { };
        public bool PermitQuit = false;

        #region Methods
        private void Awake()
        {
            if (this.SingletonInit(this, false, true) == false)
                return;

            Object.DontDestroyOnLoad(this.gameObject);     
        }

        private void OnDestroy()
        {
            SingletonDestroy();
        }

        void LateUpdate()
        {

        }

        void OnApplicationQuit()
        {
            // In the editor the quit goes ahead: executor shutdown, then OnQuit listeners, then
            // the config save, in that order.
            if (!this.PermitQuit && Application.isEditor)
            {
                TaskExecutor.Shutdown();
                DispatchOnQuitEvent();         

                GameConfig.Save();
            }
            else if (!this.PermitQuit)
            {
                // Cancels the quit and exits the active scene when it has the checked name; any
                // other scene hands over to Quitter.
                Application.CancelQuit();
                if (SceneManager.GetActiveScene().name == "Ylands")
                {
                    CScene.Instance.ExitAsync();
                }
                else
                {
                    Quitter.Quit();
                }
            }
            else
            {
                DispatchOnQuitEvent();
            }
        }


        private void DispatchOnQuitEvent()
        {
            // A listener's exception is logged so quit handling continues. Subscribers after the
            // throwing one in the invocation list are not called.
            try
            {
                this.OnQuit();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs before the first scene loads and creates the GameObject whose Awake registers the
        /// singleton.
        /// </summary>
        [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad, Order = -2)]
        private static void RuntimeInitialize()
        {
            var quitGameObject = new GameObject("Application Quit");
            quitGameObject.AddComponent<ApplicationQuit>();
        }
        #endregion
    }
}
