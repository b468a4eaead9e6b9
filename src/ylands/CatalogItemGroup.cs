/*
 * Defines a named catalog group of entity prototypes that is serialized as a reference and
 * translated through a single name string. ItemMembers derives the item facets of Members on first
 * use and caches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ylands.persistence;

namespace ylands
{
  public class CatalogItemGroup : DataDefinition, ITranslatableDataDefinition
  {
    [TrendingTagEditor(Name = "Trending")]
    public int TrendingVersion;
    [OptionalEditor]
    public PrefabReference CustomRepresentation;
    [ReferenceEditor(Target = RAT.Entity)]
    [SerializeAsReference(Target = RAT.Entity)]
    public EntityPrototype[] Members;
    /// <summary>
    /// Built on the first read of ItemMembers and never rebuilt, so later changes to Members do not
    /// show up in it.
    /// </summary>
    private ItemPrototype[] _itemMembers;

    public ItemPrototype[] ItemMembers
    {
      get
      {
        // Members without an ItemPrototype facet are dropped, so the array can be shorter than
        // Members.
        if (this._itemMembers == null)
          this._itemMembers = ((IEnumerable<EntityPrototype>) this.Members).Select<EntityPrototype, ItemPrototype>((Func<EntityPrototype, ItemPrototype>) (x => x.GetFacet<ItemPrototype>())).Where<ItemPrototype>((Func<ItemPrototype, bool>) (x => x != null)).ToArray<ItemPrototype>();
        return this._itemMembers;
      }
    }

    public sealed override DataDefinitionType Type
    {
      get
      {
        return DataDefinitionType.CATALOG_ITEM_GROUP;
      }
    }

    /// <summary>
    /// Only reference bindings are supported; any other binding type throws.
    /// </summary>
    protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
    {
      if (pa is SerializeAsReferenceAttribute)
        return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.CATALOG_ITEM_GROUP);
      throw new Exception(MiscExtensions.Fmt("no codec for binding of type {0}", (object) pa.GetType()));
    }

    public enum TranslatableStringID
    {
      Name,
    }

    public string NameTr
    {
      get
      {
        // Looks up the translation under the key from GetTranslatableID and passes the
        // untranslated Name along with it.
        return g.LangManager.GetItemGroupTranslation(this.GetTranslatableID(0), this.Name);
      }
    }

    public int GetTranslatableStringCount()
    {
      return 1;
    }

    public string GetTranslatableString(int stringID)
    {
      // Only one string exists, so stringID is ignored and Name is returned for any value.
      return this.Name;
    }

    public string GetTranslatableID(int stringID)
    {
      // The key wraps the group's ID as ItemGroup=<ID>.Name.
      return "ItemGroup=" + this.ID + ".Name";
    }
  }
}
