/*
 * Holds a spawn chain definition, a list of weighted links plus a root link, read from and written
 * to XML by custom codecs. Loading runs in two passes. Each link is read with its transitions kept
 * as raw target IDs. Once every link exists, the chain computes cumulative spawn thresholds, wires
 * each link back to the chain and its prototype, and resolves transition targets by ID.
 * SelectRandomLink relies on those thresholds, so it only gives weighted results after a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ylands.persistence;

namespace ylands
{
    [AlternateTypeNames("ylands.YSpawnChain")]
    public sealed class SpawnChain : DataDefinition
    {
        [TrendingTagEditor(Name = "Trending")]
        public int TrendingVersion;

        [OptionalEditor]
        public PrefabReference CatalogIcon;

        [NoAutoSerialize]
        public SpawnChainLink Root;

        [ArrayEditor(CollapseElements = true, Expand = ExpandState.Expanded)]
        [NoAutoSerialize]
        public SpawnChainLink[] Links;

        public string CatalogName = string.Empty;

        public int MaxVisualIndex { get; set; }

        public SpawnChainLink FindLink(string name)
        {
            // Returns the first link whose ID equals name, or null when none does.
            return Array.Find(Links, x => { return x.ID.Equals(name); });
        }

        /// <summary>
        /// Picks a link by weight. Thresholds are cumulative weight fractions, so weights 1, 1 and
        /// 2 give 0.25, 0.5 and 1.0, and a seed of 0.4 returns the second link. A seed that no
        /// threshold reaches falls back to the last link, so the chain needs at least one link.
        /// </summary>
        public SpawnChainLink SelectRandomLink(float seed)
        {
            for (int i = 0; i < Links.Length; i++)
            {
                if (Links[i].SpawnThreshold >= seed)
                    return Links[i];
            }

            return Links[Links.Length - 1];
        }

        static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
        {
            // Only reference bindings are supported here; any other binding type throws.
            if (pa is SerializeAsReferenceAttribute)
                return MakeReferenceXmlCodec(DataDefinitionType.SPAWN_CHAIN);
            else throw new Exception("no codec for binding of type {0}".Fmt((pa).GetType()));
        }
        /// <summary>
        /// A transition as read from XML. The target is kept as a link ID because the target link
        /// may not have been read yet.
        /// </summary>
        struct SerializedTransitionData
        {
            public SpawnChainTransitionFlags Flags;
            public String evt;
            public String target;
            public PrefabReference particles;
        
            public SpawnChainTransition MakeTransition(SpawnChain chain)
            {
                var t  = new SpawnChainTransition();
                t.Flags = Flags;
                t.Particles = particles;

                // Resolves the target by ID among the chain's links; when no link matches, Target
                // keeps its default. The event name is not copied here, because the caller stores
                // it as the entry name.
                for (int i = 0; i < chain.Links.Length; i++)
                {
                    if (chain.Links[i].ID == target)
                    {
                        t.Target = chain.Links[i];
                        break;
                    }
                }

                return t;
            }
        }
        public override DataDefinitionType Type
        {
            get { return DataDefinitionType.SPAWN_CHAIN; }
        }

        static XmlCodec GetCustomXmlCodec()
        {
            // Link serializer: the builder handles the ordinary fields, and the custom part writes
            // and reads the transitions block.
            var linkserializer = new XmlVersionedSerializerBuilder(typeof(SpawnChainLink))
            {
                CustomSerializer = (obj, writer, self) =>
                {
                    var link = (SpawnChainLink)obj;
                    var trs = link.Transitions;
                    writer.WriteStartElement("transitions");
                    // The size attribute lets the reader loop over a known count of transition
                    // elements.
                    writer.WriteAttributeString("size", trs.Length.ToString());
                    foreach (var tp in trs)
                    {
                        writer.WriteStartElement("transition");
                        WriteTransition(tp.Name, tp.Transition, writer);
                        writer.WriteEndElement();
                    }
                    writer.WriteFullEndElement();
                },

                CustomDeserializer = ctx =>
                {
                    var trs = new List<SerializedTransitionData>();
                    // The size attribute must be read before ReadStartElement moves the reader
                    // past the start tag.
                    var size = int.Parse(ctx.Reader.GetAttribute("size"));
                    ctx.Reader.ReadStartElement("transitions");
                    for (int i = 0; i < size; i++)
                    {
                        ctx.Reader.ReadStartElement("transition");
                        trs.Add(ReadTransition(ctx.Reader, ctx.xmlContext));
                        ctx.Reader.ReadEndElement();
                    }
                    ctx.Reader.ReadEndElement();
                    // Transitions cannot be resolved until all links exist, so the link is
                    // returned paired with its raw transitions and the chain deserializer unpacks
                    // them.
                    ctx.Instance = Tuple.Create<Object, Object>(ctx.Instance, trs);
                }
            }.Build();


            var serializer = new XmlVersionedSerializerBuilder(typeof(SpawnChain))
            {
                CustomSerializer = (obj, writer, self) =>
                {
                    var chain = (SpawnChain)obj;
                    // The root is written by ID, as an empty string when there is no root.
                    XmlUtil.WriteSingleValueElem(writer, "root", chain.Root == null ? string.Empty : chain.Root.ID);
                    writer.WriteStartElement("links");
                    writer.WriteAttributeString("size", chain.Links.Length.ToString());
                    for (int i = 0; i < chain.Links.Length; i++)
                    {
                        writer.WriteStartElement("item");
                        linkserializer.Serialize(chain.Links[i], writer);
                        writer.WriteFullEndElement();
                    }
                    writer.WriteFullEndElement();
                },

                CustomDeserializer = ctx =>
                {
                    var self = (SpawnChain)ctx.Instance;
                    var allTrs = new List<List<SerializedTransitionData>>();

                    // The root element comes first and is read by position; its ID is resolved
                    // only after all links are loaded.
                    var rootid = ctx.Reader.ReadElementContentAsString();

                    var size = int.Parse(ctx.Reader.GetAttribute("size"));
                    self.Links = new SpawnChainLink[size];
                    ctx.Reader.ReadStartElement("links");
                    for (int i = 0; i < size; i++)
                    {
                        ctx.Reader.ReadStartElement("item");
                        var tuple = (Tuple<Object, Object>)linkserializer.Deserialize(ctx.Reader, ctx.xmlContext);
                        self.Links[i] = (SpawnChainLink)tuple._1;
                        allTrs.Add((List<SerializedTransitionData>)tuple._2);
                        ctx.Reader.ReadEndElement();
                    }
                    ctx.Reader.ReadEndElement();

                    // Thresholds are running sums of weights divided by the total: weights 1 and 3
                    // give 0.25 and 1.0. If every weight is zero, each threshold is 0/0, which is
                    // NaN, and SelectRandomLink then always returns the last link.
                    var sum = self.Links.Select(x => x.SpawnWeight).Sum();
                    float t = 0.0f;

                    for (int i = 0; i < self.Links.Length; i++)
                    {
                        // For each link, sets its threshold, back-references and transitions, plus
                        // the prototype's ParentLink. The module's multiplayer load and the
                        // client-side transition replay read ParentLink back.
                        var link = self.Links[i];
                        t += link.SpawnWeight;
                        link.SpawnThreshold = t / sum;
                        // Chain is needed by ToString, by the link reference codec and by the
                        // module's binary save.
                        link.Chain = self;
                        link.IndexInParent = i;

                        // transitions need the resolved children
                        var alltransitions = allTrs[i];
                        link.Transitions = new SpawnChainLink.TransitionEntry[alltransitions.Count];
                        for (int j = 0; j < alltransitions.Count; j++)
                        {
                            var trdata = alltransitions[j];
                            link.Transitions[j].Name = trdata.evt;
                            // Targets are looked up in self.Links, which is fully filled by now,
                            // so references to later links also resolve.
                            link.Transitions[j].Transition = trdata.MakeTransition(self);
                        }

                        // assign links to their prototypes
                        link.Prototype.ParentLink = link;
                    }

                    // MaxVisualIndex is the largest WorldPrefabs count over all links.
                    self.MaxVisualIndex = self.Links.Select(x => x.Prototype.WorldPrefabs.Length).Max();
                    // Root is null when the stored ID is empty or matches no link.
                    self.Root = Array.Find(self.Links, x => { return x.ID.Equals(rootid); });
                }
            }.Build();

            // Reading and writing both go through the chain serializer, which calls the link
            // serializer for each item.
            return new XmlCodec
            {
                Reader = new XmlDeserializer(serializer.Deserialize),
                Writer = new XmlSerializer(serializer.Serialize)
            };
        }

        /// <summary>
        /// Always writes target, event and spawndrop, and writes retainHp, fade and particles only
        /// when they are set, in the order ReadTransition expects.
        /// </summary>
        static void WriteTransition(String evt, SpawnChainTransition tr, XmlWriter writer)
        {
            // reads elements explicitly, do not change order
            XmlUtil.WriteSingleValueElem(writer, "target", tr.Target != null ? tr.Target.ID : string.Empty);
            XmlUtil.WriteSingleValueElem(writer, "event", evt);
            XmlUtil.WriteSingleValueElem(writer, "spawndrop", tr.SpawnDrop);
            if (tr.RetainHp)
                XmlUtil.WriteSingleValueElem(writer, "retainHp", true);
            if (tr.Fade)
                XmlUtil.WriteSingleValueElem(writer, "fade", true);
            if (tr.Particles.IsValid)
                XmlUtil.WriteSingleValueElem(writer, "particles", tr.Particles.Name);
        }

        /// <summary>
        /// Reads the first three elements by position, then each optional element only if it is the
        /// next one, so the optional elements must keep their write order.
        /// </summary>
        static SerializedTransitionData ReadTransition(XmlReader reader, Context context)
        {
            var trn = new SerializedTransitionData();

            // reads elements explicitly, do not change order
            trn.target = reader.ReadElementContentAsString();
            trn.evt = reader.ReadElementContentAsString();
            if (reader.ReadElementContentAsBoolean())
                trn.Flags |= SpawnChainTransitionFlags.SpawnDrop;

            if (reader.IsStartElement("retainHp") && reader.ReadElementContentAsBoolean())
                trn.Flags |= SpawnChainTransitionFlags.RetainHp;

            if (reader.IsStartElement("fade") && reader.ReadElementContentAsBoolean())
                trn.Flags |= SpawnChainTransitionFlags.Fade;

            if (reader.IsStartElement("particles"))
            {
                string v = reader.ReadElementContentAsString();
                // The particle prefab name is registered through the prefab database to get a
                // reference.
                trn.particles = context.DB.PrefabDb.AddResourcePrefab(v, false);
            }
            return trn;
        }
    }
}
