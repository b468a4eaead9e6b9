/*
 * On the local result it opens the map panel, whatever the error code; ChangeWorldState is not
 * overridden.
 */
using ylands;
using ylands.gui;
using TerrainEngine;
using UnityEngine;

public class YOpenMapAction : YAction {
	
	public YOpenMapAction () {}
	
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.UNSPECIFIED;
		}
	}
	
	public override void OnResult_Local (int errorCode, Player player, ActionTarget target) {
		ylands.gui.g.PanelManager.ShowPanel(GameObject.FindObjectOfType<ylands.gui.CGUIMap>());
	}
}
