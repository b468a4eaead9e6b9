/*
 * Shared state for catalog entries: filter flags, favorite, disabled and trending markers, and a
 * parent link that the transitive properties walk up.
 */
namespace ylands.gui
{
    public abstract class ACatalogEntry : ICatalogEntry
    {
        public CatalogFilterFlags _flags;
        public bool _favorite;
        public bool _disabled; 
        public bool _trending;
        public ACatalogEntry _parent;

        public override bool IsFavorite
        {
            get
            {
                return _favorite;
            }
            set
            {
                _favorite = value;
            }
        }

        public bool IsFavoriteTransitively
        {
            get
            {
                // True when this entry or any ancestor is favorite. The check stops at the first
                // true value or at an entry with no parent.
                return _favorite || _parent != null && _parent.IsFavoriteTransitively;
            }
        }

        public bool IsTrendingTransitively
        {
            get
            {
              return _trending || _parent != null && _parent.IsTrendingTransitively;
            }
        }

        public override CatalogFilterFlags Flags
        {
            get
            {
                return _flags;
            }
        }
    }
}
