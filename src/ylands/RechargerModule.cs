/*
 * Defines a charger pack carried in inventory. RechargerFacet attaches a RechargerModule to each
 * new entity. IsFull reads the prototype's IsCharged flag, and Capacity borrows MaxCharge from a
 * RechargeableModule on the same entity. The module claims no property slots and saves nothing.
 * CmdChargeItem chooses among these packs, and WuChargeItem spends one.
 */
using Bolt;
using UdpKit;
using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Facet (=prototype properties) of the module
    /// </summary>
    public class RechargerFacet : EntityPrototypeFacet
    {
        public bool IsCharged = false;

        public override void SetupInstance(Entity newObject)
        {
            RechargerModule module = new RechargerModule();
            module.Facet = this;
            newObject.AddModule(module);
        }
    }

    public class RechargerModule : PermanentModuleBase
    {
        /// <summary>
        /// Looked up once on attach. Capacity needs a RechargeableModule on the same entity that is
        /// already attached by then.
        /// </summary>
        private RechargeableModule _rechargeableModul;

        public RechargerFacet Facet;

        private const int BinaryFormatVersion = 0;

        public bool IsFull
        {
            get { return Facet.IsCharged; }
        }

        public float Capacity
        {
            get { return _rechargeableModul.Facet.MaxCharge; }
        }

        public RechargerModule()
        {

        }
        /// <summary>
        /// Nothing is written or read, so both sides stay symmetric at zero bytes.
        /// </summary>
        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
        }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
            _rechargeableModul = parent.GetModule<RechargeableModule>();
        }
    }
}
