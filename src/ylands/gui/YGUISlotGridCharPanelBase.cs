namespace ylands.gui
{
    /// <summary>
    /// Base class for interface panels on the character screen that still need to be cross-referenced for bitmask
    /// behavior
    /// </summary>
    public abstract class YGUISlotGridCharPanelBase : YGUISlotGrid
    {
        public abstract void OnFilterStringChanged(string filterText);

        public abstract void OnFilterClassChanged(Tag clazz);

        public void OnSwitchToThis(string filterText, Tag clazz)
        {
            OnFilterStringChanged(filterText);
            OnFilterClassChanged(clazz);
            PopulateGrid();
        }

        public override void SetFilter(string filterstr, Tag filterclass)
        {
            // Grids of this kind filter through OnFilterStringChanged and OnFilterClassChanged;
            // the shared SetFilter path throws.
            throw new System.Exception("don't use this");
        }
    }
}
