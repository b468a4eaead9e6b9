/*
 * Gives tools a stored charge and shows it on the tool. When an entity is built from a
 * RechargeableFacet prototype, the facet creates a RechargeableModule and attaches it. The module
 * keeps the current charge in one networked property slot and saves it as a single float. It sorts
 * the charge into one of four bands, and the band sets the texture offset of a drill's charge
 * display; whether the charge is above zero sets the "ON" animation of the player holding the
 * tool. On attach the module fills its band table and recharges to full. Each SetCharge refreshes
 * the visuals and flushes the property change, and clients refresh again when the module's
 * property bit arrives in a change mask.
 */
using Bolt;
using System.Collections.Generic;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public class ToolFacet : EntityPrototypeFacet
    {
        public enum ToolType : int
        {
            GENERIC_TOOL = -1,
            /// <summary>
            /// These values are passed as the "ToolType" animator integer in HoldingTool, so a
            /// generic tool sends -1 and a drill sends 0.
            /// </summary>
            DRILL = 0
        }

        public ToolType Type = ToolType.GENERIC_TOOL;

        public override void SetupInstance(Entity newObject)
        {
        }
    }

    public class RechargeableFacet : ToolFacet
    {
        public float MaxCharge = 100.0f;

        public override void SetupInstance(Entity newObject)
        {
            RechargeableModule module = new RechargeableModule();
            module.Facet = this;
            newObject.AddModule(module);
        }

        /// <summary>
        /// One slot, which matches Properties._COUNT, the single CURRENT_CHARGE value.
        /// </summary>
        public override int ReservedPropertyCount
        {
            get
            {
                return 1; // SOFT retrofitting of new modules won't work like this for existing entities !!!
            }
        }
    }

    public class RechargeableModule : PermanentModuleBase
    {
        private enum ChargeStates
        {
            HIGH,
            MEDIUM,
            LOW,
            DISCHARGED
        }

        /// <summary>
        /// Indices are relative to the module's property buffer offset; _COUNT is passed on attach
        /// to claim that many slots.
        /// </summary>
        public enum Properties
        {
            _BEGIN,
            CURRENT_CHARGE = _BEGIN,

            _END,
            _COUNT = _END,
        }
        private SkinnedMeshRenderer _chargeIndicator;
        private Animator _anim;


        /// <summary>
        /// Maps each band to a texture offset. It is filled in OnAttach, so the module must be
        /// attached before GetOffsetIndex or UpdateAllIndicators can look up a band.
        /// </summary>
        private Dictionary<ChargeStates, Vector2> _OffsetIndexes = new Dictionary<ChargeStates, Vector2>();




        private const int BinaryFormatVersion = 0;
        public RechargeableFacet Facet { get; set; }

        public System.Action OnFullRecharge;

        public float CurrentCharge
        {
            get { return GetProperty((int)Properties.CURRENT_CHARGE); }
            private set { SetProperty((int)Properties.CURRENT_CHARGE, value); }
        }

        public RechargeableModule()
        {
           
        }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
            // Dictionary.Add throws on a duplicate key, so OnAttach can run only once per module
            // instance.
            _OffsetIndexes.Add(ChargeStates.DISCHARGED, new Vector2(2.0f, 1.0f));
            _OffsetIndexes.Add(ChargeStates.HIGH, new Vector2(0.7f, 1.0f));
            _OffsetIndexes.Add(ChargeStates.MEDIUM, new Vector2(0.5f, 1.0f));
            _OffsetIndexes.Add(ChargeStates.LOW, new Vector2(0.3f, 1.0f));
            // Every newly attached module starts at MaxCharge, and OnFullRecharge fires if
            // anything has subscribed by then.
            RechargeToMax();
        }

        /// <summary>
        /// With MaxCharge 100: a charge of 66.67 or more is HIGH and 33.33 up to 66.67 is MEDIUM.
        /// Any other nonzero value, negative ones included, is LOW. Exactly 0 is DISCHARGED.
        /// </summary>
        ChargeStates GetStateByValue()
        {
            if (CurrentCharge >= 2f * (Facet.MaxCharge / 3f))            
                return ChargeStates.HIGH;

            if (CurrentCharge >= Facet.MaxCharge / 3f) 
                return ChargeStates.MEDIUM;

            if (CurrentCharge != 0.0f)
                return ChargeStates.LOW;

            return ChargeStates.DISCHARGED;
        }

        /// <summary>
        /// Reads the one float that SerializeToBinary writes and ignores selfFormatVersion. It sets
        /// the property through the private setter only, so it neither refreshes indicators nor
        /// flushes.
        /// </summary>
        public override void DeserializeFromBinary(ylands.persistence.BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            CurrentCharge = s.ReadFloat();
        }

        public override void SerializeToBinary(ylands.persistence.BinarySerializer s, ObjectWriteContext context)
        {
            s.Write(CurrentCharge);
        }

        public override void OnGoAttached()
        {
            base.OnGoAttached();
            InitChargeIndicatior(Entity.GO);
        }


        public void InitChargeIndicatior(GameObject go)
        {
            if (go == null)
                return;

            // Only drills look up the "Power_Charge_Display" child. Other tool types leave
            // _chargeIndicator null, and UpdateAllIndicators then skips the texture.
            if (Facet.Type == ToolFacet.ToolType.DRILL)
                _chargeIndicator = go.transform.Find("Power_Charge_Display").GetComponent<SkinnedMeshRenderer>();

            _anim = go.GetComponent<Animator>();
            UpdateAllIndicators();
        }

        public void RechargeToMax()
        {
            SetCharge(Facet.MaxCharge);
            if (OnFullRecharge != null)            
                OnFullRecharge();
        }

        /// <summary>
        /// Stores the value unclamped; WuChargeItem clamps with Mathf.Min before calling this.
        /// </summary>
        public void SetCharge(float charge)
        {
            CurrentCharge = charge;
            UpdateAllIndicators();
            // Skipped while the module is not yet on an entity, so the value set during attach is
            // not flushed from here.
            if (Entity != null)
                Entity.FlushPropertyChanges(Entity);
        }

        public Vector2 GetOffsetIndex()
        {
            return _OffsetIndexes[GetStateByValue()];
        }
        public void UpdateAllIndicators()
        {
            if (_chargeIndicator != null)
                _chargeIndicator.material.mainTextureOffset = GetOffsetIndex();

            // Reaches a player only when a CPlayerScript sits above the animator and that player
            // holds an active item; the "ON" flag is true while the charge is above 0.
            if (_anim != null && _anim.GetComponentInParent<CPlayerScript>() != null && _anim.GetComponentInParent<CPlayerScript>().Player.ActiveItem != null)
                _anim.GetComponentInParent<CPlayerScript>().Player.ToggleActiveItemAnimation("ON", CurrentCharge > 0.0f);
        }

        public override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
        {
            // The module's single property sits at bit _propertyBufferOffset of the mask; with an
            // offset of 5 this tests bit value 32.
            if (((changedPropertyFlags >> _propertyBufferOffset) & 1) != 0)
            {
                UpdateAllIndicators();
            }
        }


    }
}
