/*
 * Shows a fixed key or button hint for one or two action triggers named in the inspector, using
 * elements taken from the interaction hint manager and laid out under this object's
 * HorizontalLayoutGroup. Enabling builds the hint and subscribes RefreshHint to controller type
 * changes so the icons are rebuilt when the input device switches; disabling unsubscribes and
 * hands the elements back. RefreshHint clears the previous elements first, so repeated refreshes
 * do not stack hints.
 */
namespace ylands.gui
{
	using System.Collections.Generic;
	using ylands;
	using UnityEngine;
	using UnityEngine.UI;


	public class YGUIInteractionHintFixedElement : MonoBehaviour
	{
		public string m_ActionTrigger;
		public string m_ActionTrigger2;

		public bool m_SuppressDesc;

		private YGuiInteractionHintElement m_HintElement;
		private List<YGuiInteractionHintElement> m_HintElementsList = new List<YGuiInteractionHintElement>();


		private void OnEnable()
		{
			this.RefreshHint();
			CControls.OnControllerTypeChanged += this.RefreshHint;
		}

		private void OnDisable()
		{
			CControls.OnControllerTypeChanged -= this.RefreshHint;
			this.ClearHintElements();
		}


		/// <summary>
		/// Releases each element from the last refresh by clearing both usage flags and
		/// deactivating it, skipping entries destroyed meanwhile; emptying the list keeps a later
		/// clear from touching them again.
		/// </summary>
		private void ClearHintElements()
		{
			foreach( var elem in m_HintElementsList )
			{
				if( elem != null)
				{
					elem.Used = false;
					elem.UsedOutsideHintManager = false;
					elem.gameObject.SetActive( false );
				}
			}

			m_HintElementsList.Clear();
		}

		private void RefreshHint()
		{
			this.ClearHintElements();

			// With no trigger name nothing is shown; the old elements were already cleared above.
			if( string.IsNullOrEmpty( m_ActionTrigger ) )
				return;

// ATTN: HACK! dynamically change padding of HorizontalLayoutGroup to force more space for gamepad signs overhang.
			var hlayoutGrp = base.gameObject.GetComponent<HorizontalLayoutGroup>();
			RectOffset tmpPadding = hlayoutGrp.padding;
			tmpPadding.top = g.GamepadActive ? 10 : 0;
			hlayoutGrp.padding = tmpPadding;
// ATTN-END: HACK! dynamically change padding of HorizontalLayoutGroup to force more space for gamepad signs overhang.

			ActionTrigger actionTrigger;
			var exists = CTextTools.ActionTriggerForName( m_ActionTrigger, out actionTrigger );
			if( !exists )
				return;

			// The out parameter is overwritten even when the lookup fails, so any failure,
			// including an empty second name, ends with _COUNT passed to the manager as the second
			// action.
			var actionTrigger2 = ActionTrigger.PRIMARY_ACTION;
			exists = !string.IsNullOrEmpty( m_ActionTrigger2 ) && CTextTools.ActionTriggerForName( m_ActionTrigger2, out actionTrigger2 );
			if( !exists )
				actionTrigger2 = ActionTrigger._COUNT;
			
			// The returned list replaces the field, so ClearHintElements later releases exactly
			// these elements.
			m_HintElementsList = YGUIIneractionHintManager.Instance.AddElement( actionTrigger, string.Empty, controlHeld : true, overrideImage : null, kAction2 : actionTrigger2, usedOutsideHintManager : true );
			for( var i = 0; i < m_HintElementsList.Count; ++i )
			{
				var elem = m_HintElementsList[i];

				if( elem == null || elem.gameObject == null )
					continue;

				elem.Used = true;
				elem.UsedOutsideHintManager = true;
				if(m_SuppressDesc && elem.ElementType == YGuiInteractionHintElement.EELementType.Text)
				{
					elem.gameObject.SetActive( false );
				}
				else
				{
					// Unit scale and zero position let the HorizontalLayoutGroup place the
					// element.
					elem.transform.SetParent( base.transform );
					elem.transform.localScale = Vector3.one;
					elem.transform.localPosition = Vector3.zero;
					elem.gameObject.SetActive( true );

					if(	elem.ElementType == YGuiInteractionHintElement.EELementType.ImageGamepadWModifier )
					elem.transform.SetAsFirstSibling();
					// Icon elements take their min width from the width control object when one is
					// set; text elements use their own sizeDelta.x, so the layout reserves room
					// for each.
					if(	elem.ElementType != YGuiInteractionHintElement.EELementType.Text )
					{
						if( elem.m_WidthControlObj != null )
						{
							LayoutElement layoutEl = elem.gameObject.AddMissingComponent<LayoutElement>();
							layoutEl.minWidth = elem.m_WidthControlObj.GetComponent<RectTransform>().sizeDelta.x;
						}
					}
					else
					{
						LayoutElement layoutEl = elem.gameObject.AddMissingComponent<LayoutElement>();
						layoutEl.minWidth = elem.gameObject.GetComponent<RectTransform>().sizeDelta.x;
					}
				}
			}
		}
	}
}
