// The server monitor's scene, built in code: the main page, the network manager and the panels that the main
// page opens (inactive until shown), with the buttons, fields, dropdowns, texts and canvases their fields name.
using quarero.ServerMonitor;
using UnityEngine;
using UnityEngine.UI;
using ylands.ServerMonitor;

namespace Monitor
{
    public static partial class Program
    {
        /// <summary>
        /// Registered in Main as the builder for the monitor's only scene. It builds the three
        /// panels first, then the main page, and finally hands the panels to the main page through
        /// its fields, so each panel exists before it is assigned.
        /// </summary>
        public static void BuildScene()
        {
            // Only the Transform is kept, because every panel and the main page hang directly
            // under it through SetParent.
            var canvas = new GameObject("Canvas", typeof(Canvas)).transform;
            // The network manager gets its own root object outside the canvas and is not stored or
            // wired to anything here.
            new GameObject("NetworkManager", typeof(NetworkManager));

            // Panel returns the component on an already inactive object, so the admin panel's
            // buttons, fields and texts below are created inside an inactive hierarchy.
            var admin = Panel<AdminTools>(canvas, "AdminTools");
            admin.OKButton = Ui<Button>(admin, "OKButton");
            admin.BackButton = Ui<Button>(admin, "BackButton");
            admin.PromoteButton = Ui<Button>(admin, "PromoteButton");
            admin.DemoteButton = Ui<Button>(admin, "DemoteButton");
            admin.KickButton = Ui<Button>(admin, "KickButton");
            admin.BanButton = Ui<Button>(admin, "BanButton");
            admin.PlayersDropdown = Dropdown(admin, "PlayersDropdown");
            admin.CurrentGameText = Ui<Text>(admin, "CurrentGameText");
            admin.MaxPlayersInputField = Field(admin, "MaxPlayersInputField");
            admin.ServerPasswordInputField = Field(admin, "ServerPasswordInputField");

            var host = Panel<HostGame>(canvas, "HostGame");
            host.OKButton = Ui<Button>(host, "OKButton");
            host.BackButton = Ui<Button>(host, "BackButton");
            host.ScenariosDropdown = Dropdown(host, "ScenariosDropdown");
            host.SavesDropdown = Dropdown(host, "SavesDropdown");
            host.MaxPlayersInputField = Field(host, "MaxPlayersInputField");
            host.ServerPasswordInputField = Field(host, "ServerPasswordInputField");
            host.CreateModeCanvas = Ui<Canvas>(host, "CreateModeCanvas");
            host.DayDurationSlider = Ui<Slider>(host, "DayDurationSlider");
            host.LandCountSlider = Ui<Slider>(host, "LandCountSlider");
            host.LandSizeSlider = Ui<Slider>(host, "LandSizeSlider");
            host.LandHeightSlider = Ui<Slider>(host, "LandHeightSlider");
            // The new yland's first size, height and land count, the game's yland creator's (0.75, 3, one land).
            host.LandSizeSlider.value = 0.75f;
            // Slider clamps value to its range, and maxValue starts at 1, so the maximum is raised
            // before the value is set. Setting the value to 3 first would store 1.
            host.LandHeightSlider.maxValue = 4;
            host.LandHeightSlider.value = 3;
            host.LandCountSlider.maxValue = 4;
            host.LandCountSlider.value = 1;
            host.YlandNameInput = Field(host, "YlandNameInput");
            host.SeedInput = Field(host, "SeedInput");
            host.DateInput = Field(host, "DateInput");
            host.TimeInput = Field(host, "TimeInput");
            // The first date and time, the game's yland creator's (1 July 2015, 8:00), written as the panel reads them.
            host.DateInput.text = ylands.gui.CGUIPanelYlandCreator.DEFAULT_DATETIME.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, System.Globalization.CultureInfo.InvariantCulture);
            host.TimeInput.text = "8:00";
            host.DayDurationText = Ui<Text>(host, "DayDurationText");
            host.LandCountText = Ui<Text>(host, "LandCountText");
            host.LandSizeText = Ui<Text>(host, "LandSizeText");
            host.LandHeightText = Ui<Text>(host, "LandHeightText");
            host.LocationsDropdown = Dropdown(host, "LocationsDropdown");
            // The five locations that the server's bridge knows, named by the biome area each one generates; the one whose
            // area ships (1) is chosen first (the others' worlds can't be generated here).
            foreach (int biomeArea in new[] { 4, 1, 3, 2, 5 })
                host.LocationsDropdown.options.Add(new Dropdown.OptionData("Biome area " + biomeArea));
            // Indices follow the array above, so index 1 is the second entry, 1, and the dropdown
            // shows "Biome area 1".
            host.LocationsDropdown.value = 1;
            host.RandomSitesDropdown = Dropdown(host, "RandomSitesDropdown");
            host.TerrainTypeDropdown = Dropdown(host, "TerrainTypeDropdown");

            var edit = Panel<EditServer>(canvas, "EditServer");
            edit.OKButton = Ui<Button>(edit, "OKButton");
            edit.BackButton = Ui<Button>(edit, "BackButton");
            edit.AdapterDropdown = Dropdown(edit, "AdapterDropdown");
            edit.EditServerLabel = Ui<Text>(edit, "EditServerLabel");
            edit.NameTextField = Field(edit, "NameTextField");
            edit.LocalPortTextField = Field(edit, "LocalPortTextField");
            edit.RemotePortTextField = Field(edit, "RemotePortTextField");

            // The main page is added last: its Awake reads the panels above.
            var main = new GameObject("MainPage", typeof(RectTransform)).AddComponent<MainPage>();
            main.transform.SetParent(canvas, false);
            main.StartButton = Ui<Button>(main, "StartButton");
            main.RestartButton = Ui<Button>(main, "RestartButton");
            main.StopButton = Ui<Button>(main, "StopButton");
            main.HostGameButton = Ui<Button>(main, "HostGameButton");
            main.AdminToolsButton = Ui<Button>(main, "AdminToolsButton");
            main.SendCommandButton = Ui<Button>(main, "SendCommandButton");
            main.NewServerButton = Ui<Button>(main, "NewServerButton");
            main.EditServerButton = Ui<Button>(main, "EditServerButton");
            main.DeleteServerButton = Ui<Button>(main, "DeleteServerButton");
            main.CommandInputField = Field(main, "CommandInputField");
            main.ServerStatusText = Ui<Text>(main, "ServerStatusText");
            main.ServerDropdown = Dropdown(main, "ServerDropdown");
            main.DeleteServerCanvas = Ui<Canvas>(main, "DeleteServerCanvas");
            // The delete prompt starts hidden. Its yes and no buttons and its text are then
            // created under it and stay hidden with it until the canvas is activated.
            main.DeleteServerCanvas.gameObject.SetActive(false);
            main.DeleteYesButton = Ui<Button>(main.DeleteServerCanvas, "DeleteYesButton");
            main.DeleteNoButton = Ui<Button>(main.DeleteServerCanvas, "DeleteNoButton");
            main.DeleteServerText = Ui<Text>(main.DeleteServerCanvas, "DeleteServerText");
            main.ConsoleViewContent = Ui<RectTransform>(main, "ConsoleViewContent");
            // The console line's prefab: kept under an inactive holder, its copies are active.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            // Ui takes a Component, so the holder's Transform is passed in. The field stores the
            // Text's GameObject rather than the Text itself.
            main.ConsoleViewTextPrefab = Ui<Text>(prefabs.transform, "ConsoleViewText").gameObject;
            main.AdminTools = admin;
            main.HostGame = host;
            main.EditServer = edit;
        }

        /// <summary>
        /// worldPositionStays is false, so the panel keeps its own local layout instead of being
        /// offset to preserve a world position. The object is deactivated before AddComponent, so
        /// the panel component's Awake waits until the panel is first shown.
        /// </summary>
        static T Panel<T>(Transform canvas, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(canvas, false);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The constructor already adds a RectTransform, so Ui&lt;RectTransform&gt; finds that one
        /// with GetComponent instead of adding a second transform. For any other type that is not
        /// yet present, AddComponent creates it.
        /// </summary>
        static T Ui<T>(Component parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>
        /// The child Text named "Label" becomes captionText, where the dropdown shows the text of
        /// its selected option, for example the location chosen above.
        /// </summary>
        static Dropdown Dropdown(Component parent, string name)
        {
            var dropdown = Ui<Dropdown>(parent, name);
            dropdown.captionText = Ui<Text>(dropdown, "Label");
            return dropdown;
        }

        /// <summary>
        /// The child Text named "Text" becomes textComponent, which shows the field's text, such as
        /// the date and time set in BuildScene.
        /// </summary>
        static InputField Field(Component parent, string name)
        {
            var field = Ui<InputField>(parent, name);
            field.textComponent = Ui<Text>(field, "Text");
            return field;
        }
    }
}
