/*
 * Fills an inventory-style slot with the visual of a redeemable account property and remembers
 * that property so other code can read it back. SetContent clears the slot, gets a cached visual
 * for the property and assigns it. RemoveContent clears the stored property after the base
 * cleanup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace ylands.gui

{
	public class YGUISlotContentRedeemEntry : YGUISlotContent
	{
		IAccountPropertyDescriptor m_PropertyDesc; 

		
		public void SetContent(IAccountPropertyDescriptor propertyDesc)
		{
            // Old content is removed first so the slot never keeps two visuals.
            RemoveContent();
            var cgo = YGuiSlotGoCache.AcquireSanitized(new SlotGoKey(propertyDesc.GetVisual(),
                                                                     default(PrefabAdornments)));
            var go = cgo.Go;
			m_PropertyDesc = propertyDesc;

            var sizeText = string.Empty;
			// When no GameObject comes back, the slot stays empty, but the property is still
			// stored and the size text is still cleared.
			if (go)
			{
				AssignSanitizedContentGo(go);
			}

			ParentSlot.SizeText = sizeText;
		}

		public override void RemoveContent()
		{
			base.RemoveContent();

			// The property is cleared after the base cleanup, so Property returns null once the
			// content is gone.
			m_PropertyDesc = null;
		}

		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);

		}

		public IAccountPropertyDescriptor Property
		{
			get { return m_PropertyDesc; }
		}

		public override string ContentHintName
		{
			get
			{
				return string.Empty;
			}

		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);

		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);


		}

	}
}
