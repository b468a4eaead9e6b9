/*
 * Sorts editor objects so that entities come first, game logic objects come last and every other
 * kind falls in between. Objects of the same rank are ordered by ascending uid.
 */
namespace ylands.scripts
{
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

            // Example: an entity has rank 0 and an object that is neither an entity nor a game
            // logic object has rank 1, so 0.CompareTo(1) returns -1. The two type checks above
            // give the same answer for the entity and game logic pair.
            int rank = Rank(x).CompareTo(Rank(y));
            if (rank != 0)
                return rank;

            // The uint values are compared directly, so the sign holds for any two uids.
            return x.Uid.CompareTo(y.Uid);
        }

        private static int Rank(IEditorObject o)
        {
            if (o is Entity)
                return 0;
            return o is EditGameLogicObject ? 2 : 1;
        }
    }
}
