using System.Reflection;
using System.IO;
using Base.GarleVex;
using UnityEngine;
using Xunit;
using ylands;

// Analytics as the main menu starts it (its plugins) and the console reports to it.
[Collection("Engine")]
public class AnalyticsTests
{
    [Fact]
    public void ConsoleCommandIsReportedToTheAnalyticsLog()
    {
        string dataPath = Application.dataPath, persistentDataPath = Application.persistentDataPath;
        string[] resources = Resources.Folders.ToArray();
        bool wasEnabled = Analytics.IsCollectionEnabled, wasAllowed = CvarDataCollectionAllowed.Value;
        // As in a run of its own, the plugins and analytics are not started yet: an earlier test's quit stops this process's
        // service for good.
        var flags = BindingFlags.NonPublic | BindingFlags.Static;
        FieldInfo started = typeof(Analytics).GetField("_oneTimeInitialized", flags);
        if ((bool)started.GetValue(null))
            CvarDataCollectionAllowed.ChangeListener -= (System.Action)System.Delegate.CreateDelegate(typeof(System.Action), typeof(Analytics).GetMethod("OnDataCollectionPolicyChanged", flags));
        started.SetValue(null, false);
        typeof(Analytics).GetProperty("DeltaDNA").SetValue(null, null);
        typeof(ylands.gui.CStarterScene).GetField("m_PluginsInitialized", flags).SetValue(null, false);
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        string token = Path.Combine(folder, "token");
        File.WriteAllLines(token, new[] { "user_id=7", "user_name=player", "access_token=t" });
        Start.Program.Setup(new[] { "-launcherToken", token, "-persistentdatapath:" + folder, "-datapath:" + folder, "-resources:" + DefinitionsTests.ShippedResources() });
        AccountClient.Instance.LoadFromFile(null, null); // signed in by the launcher, as behind the gate
        try
        {
            EngineLoop.Start("Starter", typeof(Commandline).Assembly);

            ConsoleCommandProcessor.Process("/nosuchcommand");

            Assert.Contains("commandExecuted command=nosuchcommand valid=False", File.ReadAllText(Path.Combine(folder, "analytics.log")));
            // A run without -tester is not marked as test data, and turning data collection off reports the opt-out.
            Assert.False(Analytics.DeltaDNA.Test);
            CvarDataCollectionAllowed.Value = false;
            Assert.Contains("options option=" + CvarDataCollectionAllowed.Name + " action=False", File.ReadAllText(Path.Combine(folder, "analytics.log")));
        }
        finally
        {
            CvarDataCollectionAllowed.Value = wasAllowed;
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
                if (go != null && go.transform.parent == null) Object.DestroyImmediate(go);
            Commandline.Set(new string[0]);
            Analytics.IsCollectionEnabled = wasEnabled;
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            Resources.Folders.Clear();
            Resources.Folders.AddRange(resources);
        }
    }
}
