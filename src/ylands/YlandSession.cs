/*
 * Holds the current session id as a Guid and as its "D" string form, which SetClientSession sets
 * together. BeginMasterSession creates a fresh Guid at scene startup.
 */
using System;
using UnityEngine.SceneManagement;

namespace ylands
{
    public static class YlandSession
    {
        public static Guid SessionGuid { get; private set; }
        public static string SessionGuidString { get; private set; }

        [ExecuteOnYlandSceneStartup]
        public static void BeginMasterSession()
        {
            if (g.IsMaster)
            {
                SetClientSession(Guid.NewGuid());
            }
        }

		public static void SetClientSession(Guid sessionGuid)
		{
			SessionGuid = sessionGuid;
            SessionGuidString = sessionGuid.ToString("D");
		}
    }
}
