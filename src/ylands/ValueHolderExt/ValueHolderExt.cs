/*
 * Extension methods that push a ValueHolder step onto a shared chain while a caller walks nested
 * data, and return a guard whose Dispose pops it. Inside using blocks the chain tracks the current
 * descent, so ExtractMinimal can be taken at any depth.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ylands.ValueHolderExt {
    public static class ValueHolderExt {
        public struct HolderScopeGuard : IDisposable {
            private readonly List<ValueHolder> _holders;
            public HolderScopeGuard(List<ValueHolder> holderChain) {
                _holders = holderChain;
            }

            /// <summary>
            /// Removes the last entry rather than the one this guard pushed, so guards must be
            /// disposed once each and in reverse push order; a default guard has no list and
            /// throws.
            /// </summary>
            public void Dispose() {
                _holders.RemoveAt(_holders.Count - 1);
            }
        }
        
        public static HolderScopeGuard PushField(this List<ValueHolder> self,
                                                 object holder,
                                                 FieldInfo field) {
            self.Add(ValueHolder.MakeFromField(holder, field));
            return new HolderScopeGuard(self);
        }

        public static HolderScopeGuard PushArrayIndex(this List<ValueHolder> self,
                                                      Array holder,
                                                      int index) {
            self.Add(ValueHolder.MakeFromArray(holder, index));
            return new HolderScopeGuard(self);
        }

        public static HolderScopeGuard PushCollectionElement(this List<ValueHolder> self,
                                                             persistence.ICollectionAdder adder) {
            self.Add(ValueHolder.MakeFromCollection(adder));
            return new HolderScopeGuard(self);
        }

        public static HolderScopeGuard PushDictionaryValue(
            this List<ValueHolder> self,
            System.Collections.IDictionary holder,
            object key) {
            self.Add(ValueHolder.MakeFromDictionaryKey(holder, key));
            return new HolderScopeGuard(self);
        }

        public static ValueHolder[] ExtractMinimal(this List<ValueHolder> self) {
            return ValueHolder.ExtractMinimal(self);
        }
    }
}
