/*
 * Base for data definitions identified by an AssetID and typed by a DataDefinitionType. It
 * implements IDataDefinition by exposing its own fields and treats equality as reference identity.
 * It also builds XML codecs that store a definition reference as its integer ID and resolve that
 * ID through the owning data source when read.
 */
using System;
using ylands.persistence;

namespace ylands
{
    [DataVersion(0)]
    public abstract class DataDefinition : IDataDefinition
    {
        [HideInEditor]
        public AssetID ID = new AssetID();
        [HideInEditor]
        public bool Disabled = false;
        [UppercaseEditor]
        public string Name = string.Empty;
        public bool Unlisted = false;

        [TextBoxEditor(CustomOrder = 100, Expand = ExpandState.ExpandAndCenter)]
        [AutoSerialize]
        [HideInEditor]
        public string Comment = String.Empty;

        public abstract DataDefinitionType Type { get; }


        protected DataDefinition()
        {
        }

        /// <summary>
        /// The writer stores only the ID, or 0 for null. The reader wraps the integer in a
        /// DataDefinitionReference of the given type and hands it to _GetOrPatchLater with the
        /// context graph.
        /// </summary>
        public static XmlCodec MakeReferenceXmlCodec(DataDefinitionType type)
        {
            return new XmlCodec()
            {
                Writer = (obj, writer) =>
                {
                    writer.WriteValue(obj != null ? (int) ((DataDefinition) obj).ID : 0);
                },
                Reader = (reader, context) =>
                {
                    var refr = new DataDefinitionReference(type, new AssetID(reader.ReadContentAsInt()));
                    return context.DB._GetOrPatchLater(refr, context.Graph);
                }
            };
        }

        public virtual void OnAfterRegister()
        {
        }

        public virtual void OnBeginPlay()
        {
        }

        /// <summary>
        /// Sealed together with Equals so both keep object identity. Two definitions with the same
        /// ID are still unequal unless they are the same instance.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public sealed override bool Equals(object obj)
        {
            return this == obj;
        }

        public override string ToString()
        {
            // Example: a definition named AXE prints its Type, then 'AXE', then its ID in
            // parentheses. A null Name prints as ''.
            return string.Format("{0} '{1}' ({2})", Type.ToString(), Name ?? string.Empty, ID.ToString());
        }

        public DataSource DB { get; set; } // optional reference to the "owner" 

        #region IDataDefinition
        AssetID IDataDefinition.GetID()
        {
            return ID;
        }

        void IDataDefinition.SetID(AssetID id)
        {
            this.ID = id;
        }

        virtual public string GetName()
        {
            return this.Name;
        }

        DataDefinitionType IDataDefinition.GetDefinitionType()
        {
            return this.Type;
        }

        void IDataDefinition.SetDB(IDataDefinitionProvider db)
        {
            // The cast throws if the provider is not a DataSource.
            this.DB = (DataSource) db;
        }

        bool IDataDefinition.GetDisabled()
        {
            return this.Disabled;
        }

        virtual public string GetNameTr()
        {
            return this.Name;
        }
        #endregion IDataDefinition
    }
}
