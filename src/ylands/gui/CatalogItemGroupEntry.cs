/*
 * Group entry for one database item group. Its icon, trending, favorite and disabled state come
 * from the CatalogItemGroup, and its members are the entity entries gathered for that group during
 * the library build.
 */
using UnityEngine;

namespace ylands.gui
{
    public sealed class CatalogItemGroupEntry : CatalogGenericGroupEntry
    {
        private CatalogItemGroup _group;

        public CatalogItemGroupEntry(CatalogItemGroup group, ICatalogEntry[] members)
        {
            _group = group;
            _groupIcon.Prefab = group.CustomRepresentation;
            Initialize(members, Trending.IsTrending(group.TrendingVersion), CatalogFavorites.IsFavorite(group), _group.Disabled);
        }

        public override void RefreshLocalizedName()
        {
            for (int i = 0; i < _members.Length; i++)
                _members[i].RefreshLocalizedName();
            // Members are refreshed first. The group name is stored in _localizedGroupName, which
            // the focus hint and search use; LocalizedName is not assigned here.
            _localizedGroupName = _group.NameTr;
        }

        public override void GetVisualSlotDisplayData(out SlotGoKey go, out CatalogEntryDisplayFlags flags, out string sizeText)
        {
            base.GetVisualSlotDisplayData(out go, out flags, out sizeText);
            // A custom representation replaces even a searched member's visual; the flags from the
            // base call are kept.
            if (_group.CustomRepresentation.IsValid)
                go = new SlotGoKey { Prefab = _group.CustomRepresentation };
        }

        public override bool SupportsFavoriting
        {
            get
            {
                return true;
            }
        }
        public override bool IsFavorite
        {
            set
            {
                _favorite = value;
                // The favorite is persisted per group, then the same value is pushed to every
                // member.
                CatalogFavorites.SetFavorite(_group, _favorite);
                foreach (var v in _members)
                    v.IsFavorite = value;
            }
        }
    }
}
