/*
 * Restarts the current host game on a fresh copy of its exact yland. RestartAsync checks the mode
 * and scenario, starts building a new play save in the background, and leaves the scene with a
 * callback that starts RestartAfterDataReadyCoro. That coroutine waits for the save to appear in
 * the shared Box, removes the save of the game being left, makes a random avatar and sets a new
 * starter with it.
 */
using ylands.gui;
using System;
using System.Collections;
using UnityEngine;
using ylands;

namespace ylands.cc
{
	internal class CCRestartCurrentGame : ConsoleCommand
	{
		CCRestartCurrentGame()
			: base(
				"rcg",
				"restart current game")
		{
		}

		public override void Process(ExecutionContext context)
		{
			RestartAsync();
		}

		public static void RestartAsync()
		{
			// The comparison is by exact type, so types derived from HostGamePlayMode are rejected
			// too.
			if (g.Mode.GetType() != typeof (HostGamePlayMode))
			{
				throw new Exception("only use in host gameplay mode");
			}

			ScenarioSettings scenarioSettings = g.GameState.Scenario;
			ScenarioSaveData saveData = g.Saves.GetScenarioSaveData(scenarioSettings);
			ScenarioWorld scenarioWorld = saveData.LoadScenarioWorld();
			if (scenarioWorld.YlandDataType == ScenarioWorld.DataType.NONE)
			{
				throw new Exception("only use with exact ylands");
			}
			YlandSettings currentGameSettings = saveData.LoadScenarioWorld().ExactYland.LoadSettings().Clone();
			
			// The box's value stays null until the new save is ready. The coroutine polls it.
			Box<YlandSaveData> value = CStarterScene.CreatePlaySaveAsync(saveData.LoadScenarioSettings(), currentGameSettings);
			// The settings are captured before the exit, so the coroutine removes the save of the
			// game being left.
			YlandSettings settings = g.GameState.Settings;
			Func<Coroutine> waitForDataReadyCoro = () => (Coroutine)CSingleton<ApplicationQuit>.Instance.StartCoroutine(RestartAfterDataReadyCoro(scenarioSettings, settings, value));
			CScene.ExitAsync(CScene.ExitMode.EmptyScene, false, waitForDataReadyCoro);
		}

		static IEnumerator RestartAfterDataReadyCoro(ScenarioSettings scenario, YlandSettings currentGameSettings, Box<YlandSaveData> value)
		{
			ScenarioAvatarDescriptor avatar = new ScenarioAvatarDescriptor();

			if (scenario.PlayerRoles.Length > 0)
			{
				avatar.RoleId = scenario.PlayerRoles[0].Uid;
			}

			// This loop polls once per frame.
			while (value.value == null)
			{
				yield return null;
			}

			g.Saves.RemoveSaveData(currentGameSettings);

			CGUIPanelCharCreator.RandomizeCharacterDescriptor(ref avatar.Character);

			bool isFemale = CActorBodyTypes.EGender.FEMALE ==
				CActorBodyTypes.GenderFromBodyType(avatar.Character.BodyType);

			avatar.Name = CGUIPanelCharCreator.GetRandomCharName(isFemale);

			StartUp.Starter = new HostGamePlayMode(value.value, avatar);
		}
	}
}
