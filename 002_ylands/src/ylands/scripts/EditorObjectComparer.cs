namespace ylands.scripts
{
    /// <summary>
    /// Sorts entities before logic objects, and otherwise by uid.
    /// </summary>
    public class EditorObjectComparer : System.Collections.Generic.IComparer<IEditorObject>
    {
        public EditorObjectComparer()
        { }

        public int Compare(IEditorObject x, IEditorObject y)
        {
            if (x is Entity && y is EditGameLogicObject)
                return -1;

            if (x is EditGameLogicObject && y is Entity)
                return 1;

            // The uint difference is cast to int; for example 5 - 3 gives 2, and 3 - 5 wraps
            // around and casts to -2.
            return (int)(x.Uid - y.Uid);
        }
    }
}
