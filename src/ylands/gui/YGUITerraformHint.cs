/*
 * Shows an on-screen summary of the active terraforming tool's settings (mode, shape, size and
 * target voxel) with key hints beside each, as a scene singleton. Toggle switches the content
 * object and tracks its state in m_IsActive. RefreshInfo reads the tool from the player's active
 * item, fills the texts and rebuilds the key hint elements through RefreshKeybindings. When a
 * character or interaction panel opens, the hint hides and notes that it should come back, then
 * asks to be shown again once that panel closes.
 */
namespace ylands.gui
{
	using System.Collections.Generic;
	using ylands;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class YGUITerraformHint : CSingleton<YGUITerraformHint>
	{
		public GameObject m_Content;

		public Text m_ShapeText;
		public Transform m_ShapeKeybindingPos;
		
		public Text m_ModeText;
		public Transform m_ModeKeybindingPos;

		public Text m_SizeText;
		public Transform m_SideDownKeybindingPos;
		public Transform m_SideUpKeybindingPos;

		public Text m_TargetVoxelText;
		public Transform m_TargetPreviousKeybindingPos;
		public Transform m_TargetNextKeybindingPos;
		
		private bool m_IsActive;
		private bool m_ActivateWhenPossible;
		private bool m_DelegateHooked;

		private List<YGuiInteractionHintElement> m_DisplayedElements = new List<YGuiInteractionHintElement>();

		//---------------------------------------------------------------------
		//--- BUILT-IN UNITY METHODS
		//---------------------------------------------------------------------

		private void Awake()
		{
			SingletonInit( this, true, true );
			// Reading the real state before Toggle(false) keeps Toggle's early return correct:
			// content that starts hidden is left alone, and visible content gets hidden.
			m_IsActive = m_Content.activeInHierarchy;
			Toggle( false );

			YGUICanvas.OnCharPanelToggled += this.OnOverlayingPanelActive;
			YGUICanvas.OnInteractionPanelToggled += this.OnOverlayingPanelActive;
		}

		private void OnDestroy()
		{
			// Removes the settings-changed handler only if Toggle added it.
			if( m_DelegateHooked )
				LocalCallbacks.OnTerraformStgChanged -= RefreshInfo;

			YGUICanvas.OnCharPanelToggled -= this.OnOverlayingPanelActive;
			YGUICanvas.OnInteractionPanelToggled -= this.OnOverlayingPanelActive;

			this.SingletonDestroy();
		}

		//---------------------------------------------------------------------
		//--- INTERNAL METHODS
		//---------------------------------------------------------------------

		public void Toggle( bool enable )
		{
			// ATTN: it's not allowed to show the overlay
			if( enable )
				return;
			// ATTN-END: it's not allowed to show the overlay

			if( m_IsActive == enable )
				return;
			
			m_Content.SetActive( enable );
			m_IsActive = enable;

			// The handler is added at most once; m_DelegateHooked stops later toggles from
			// subscribing it again and tells OnDestroy whether to remove it.
			if( !m_DelegateHooked && enable )
			{
				LocalCallbacks.OnTerraformStgChanged += RefreshInfo;
				m_DelegateHooked = true;
			}
				

			if( enable )
				RefreshInfo();
		}

		private void RefreshInfo()
		{
			var tws = g.Player.ActiveItem.GetUltraTerraformer();

			// With the placer active, or no ultra terraformer in the active item, there is nothing
			// to describe, so the hint hides.
			if( g.Placer.IsActive || tws == null ){
				Toggle( false );
				return;
			}

			var voxelType = tws.MorphVoxelType;
			var voxelName = "";
			// A voxel type whose integer value is 0 skips the database lookup; the texts below
			// then use their generic wording instead of a voxel name.
			if( (int)voxelType != 0 )
			{
				var voxel = g.DB.GetVoxel( voxelType );
				voxelName = voxel.NameTr;
			}

			// A mode outside these four cases leaves the previous mode text in place.
			switch( tws.MorphMode )
			{
			case UltraTerraformingContext.Mode.AddVolume:
				if( (int)voxelType == 0 )
					m_ModeText.text = "ENLARGE EXISTING";
				else
					m_ModeText.text = "ADD " + voxelName;
				break;
			case UltraTerraformingContext.Mode.Flat:
				if( (int)voxelType == 0 )
					m_ModeText.text = "FLATTEN ANY TERRAIN";
				else
					m_ModeText.text = "FLATTEN  <color=red>" + voxelName + "</color> ONLY";
				break;
			case UltraTerraformingContext.Mode.Paint:
				if( (int)voxelType == 0 )
					m_ModeText.text = "PAINT PICKED TERRAIN";
				else
					m_ModeText.text = "PAINT  <color=red>" + voxelName + "</color>";
				break;
			case UltraTerraformingContext.Mode.RemoveVolume:
				if( (int)voxelType == 0 )
					m_ModeText.text = "REMOVE ANY TERRAIN";
				else
					m_ModeText.text = "REMOVE <color=red>" + voxelName + "</color> ONLY";
				break;
			}

			if( (int)voxelType == 0 )
				m_TargetVoxelText.text = "ANY";
			else
				m_TargetVoxelText.text = voxelName.ToUpper();
			
			// One decimal place, so a size of 2.5 reads "2.5m" and 3 reads "3.0m".
			m_SizeText.text = tws.MorphSize.ToString( "F1" ).ToUpper() + "m";
			m_ShapeText.text = tws.MorphShape.ToString().ToUpper();
			
			RefreshKeybindings();
		}

		private void RefreshKeybindings()
		{
			// Old key hint elements are destroyed before six new ones are created, one per anchor,
			// so refreshing does not duplicate them.
			RemoveElements();

			this.CreateKeybindingImage( Keybindings.StrRep( ActionTrigger.ITEM_ACTION_MODE_CHANGE ), m_ModeKeybindingPos );

			this.CreateKeybindingImage( Keybindings.StrRep( ActionTrigger.TERRAMORPH_SHAPE_CHANGE ), m_ShapeKeybindingPos );
			this.CreateKeybindingImage( Keybindings.StrRep( ActionTrigger.TERRAMORPH_SHAPE_SHRINK ), m_SideDownKeybindingPos );
			this.CreateKeybindingImage( Keybindings.StrRep( ActionTrigger.TERRAMORPH_SHAPE_ENLARGE ), m_SideUpKeybindingPos );

			this.CreateKeybindingImage( Keybindings.StrRep( ActionTrigger.TERRAMORPH_VOXEL_CHANGE_PREVIOUS ), m_TargetPreviousKeybindingPos );
			this.CreateKeybindingImage( Keybindings.StrRep( ActionTrigger.TERRAMORPH_VOXEL_CHANGE_NEXT ), m_TargetNextKeybindingPos );
		}

		private void RemoveElements()
		{
			// Destroys the element objects created by CreateKeybindingImage and empties the list.
			foreach( var el in m_DisplayedElements )
				GameObject.Destroy( el.gameObject );

			m_DisplayedElements.Clear();
		}

		private void CreateKeybindingImage( string text, Transform posTr )
		{
			// Each key hint is a new ButtonFixed element from the hint manager. It is labeled with
			// the key's text, placed at the anchor transform at 0.65 scale, and tracked for
			// removal.
			var el = YGUIIneractionHintManager.Instance.CreateNewElement( YGuiInteractionHintElement.EELementType.ButtonFixed, true );
			el.ElementText = text;
			el.NeedsHolding = false;

			el.transform.SetParent( posTr );
			el.transform.localScale = Vector3.one * 0.65f;
			el.transform.localPosition = Vector3.zero;
			el.gameObject.SetActive( true );

			m_DisplayedElements.Add( el );
		}

		private void OnOverlayingPanelActive( bool enabled )
		{
			// Opening a panel over a visible hint hides it and flags it; closing the panel while
			// the hint is hidden and flagged requests it again.
			if( enabled && m_IsActive )
			{
				m_ActivateWhenPossible = true;
				Toggle( false );
			}
			if( !enabled && !m_IsActive && m_ActivateWhenPossible )
			{
				Toggle( true );
			}
		}
	}
}
