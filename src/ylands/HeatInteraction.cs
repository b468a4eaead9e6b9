/*
 * Defines an item change driven by heat, for a source item or a source tag. The item turns into
 * Product after Time at Temperature or above, and it can show Particle once ParticleDelay has
 * passed. HeatReactorModule reads these fields while it tracks its temperature and elapsed time.
 */
using ylands.persistence;

namespace ylands {

    [DataVersion(0)]
    [AlternateTypeNames("ylands.YHeatItemInteraction")]
    public sealed class HeatInteraction : DataDefinition {
        [SerializeAsReference]
        [ReferenceEditor(Name="Source item", Optional=true)]
        public ItemPrototype Source;
        [OptionalEditor(Name="Source class")]
        public Tag SourceTag;
        [SerializeAsReference]
        [ReferenceEditor(Name="Yield")]
        public ItemPrototype Product;
        [TimeSpanEditor(Name="After")]
        public float Time;
        [Editor(Name="At temperature of")]
        public float Temperature;
        [OptionalEditor(Name="Show particle")]
        public PrefabReference Particle;
        [TimeSpanEditor(Name="After")]
        public float ParticleDelay;

        /// <summary>
        /// Prefers the Source item's name, then the tag's name, and otherwise returns
        /// "&lt;invalid&gt;".
        /// </summary>
        public string Name => Source != null ? Source.Name : (SourceTag.IsValid ? SourceTag.Info.Name : "<invalid>");

        static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
            // Reference bindings are written as references keyed by the heat-item-interaction
            // type; any other binding throws.
            if(pa is SerializeAsReferenceAttribute)
                return MakeReferenceXmlCodec(DataDefinitionType.HEAT_ITEM_INTERACTION);
            throw new System.Exception($"no codec for binding of type {pa.GetType()}");
        }

        public sealed override DataDefinitionType Type => DataDefinitionType.HEAT_ITEM_INTERACTION;

    }

}
