/*
 * A history point that wraps undo and redo in script deserialization. Both start overrides call
 * g.EditScripts.InitDeserialization, and both end overrides call FinalizeDeserialization, so the
 * two calls stay paired in either direction.
 */
using System.Collections.Generic;

namespace ylands.scripts.history
{
    public class HistoryPointEgloSerialization : HistoryPoint
    {
        public HistoryPointEgloSerialization(string nameKey, HistoryAtomic atomic)
            : base(nameKey, atomic)
        {
        }

         
        /// <summary>
        /// Taking a list lets one undo step cover a whole batch of atomics while initialising and
        /// finalising only once.
        /// </summary>
        public HistoryPointEgloSerialization(string nameKey, List<HistoryAtomic> atomics)
            : base(nameKey, atomics)
        {
        }

         
        protected override void UndoStart()
        {
            g.EditScripts.InitDeserialization();
        }


        protected override void RedoStart()
        {
            g.EditScripts.InitDeserialization();
        }


        protected override void UndoEnd()
        {
            g.EditScripts.FinalizeDeserialization();
        }


        protected override void RedoEnd()
        {
            g.EditScripts.FinalizeDeserialization();
        }
    }
}
