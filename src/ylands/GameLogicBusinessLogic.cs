using System;
using Base.Assets;
using UnityEngine;
using ylands.scripts;

namespace ylands
{
	/// <summary>
	/// Placer logic for the scenario editor's game logic objects (trigger zones and the like);
	/// they exist only in the editor, so placing creates them locally in both forms. One shared
	/// instance is used through INSTANCE.
	/// </summary>
	public class GameLogicBusinessLogic : PlacerBusinessLogic
	{
		public static GameLogicBusinessLogic INSTANCE = new GameLogicBusinessLogic();

		public GameLogicPrototype GameLogic;

		public override void FireControlCommands()
		{
			PlaceInEditor();
		}

		public override IEditorObject PlaceInEditor()
		{
			var eglo = g.EditScripts.CreateEditGameLogicObject(GameLogic, Placer.PreviewPosition, Placer.PreviewRotation.eulerAngles);
			AddPlacedEditorObjectHistoryPointToEditor(eglo);
			g.Editor.SetSelection(eglo, false);
			g.Placer.ObjectPlaced(Placer.PreviewPosition, Placer.PreviewRotation);
			return eglo;
		}

		public override GameObject CreatePlacedPrefab()
		{
			// The prefab path comes from the object class the prototype names.
			var eglo = (EditGameLogicObject) Activator.CreateInstance(Type.GetType("ylands.scripts." + GameLogic.ClassName));
			return UnityEngine.Object.Instantiate(AssetManager.Instance.Load<GameObject>("Prefabs/GameLogic/" + eglo.GetPrefabRelativePath()));
		}

		public override string GetLocalizedName()
		{
			return GameLogic.NameTr;
		}
	}
}
