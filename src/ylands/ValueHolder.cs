/*
 * Records one step in a path through nested data (a field, array slot, collection or dictionary
 * entry) as a holder plus a static setter delegate and its context, so a value found deep inside
 * can be written back. ExtractMinimal trims a chain to the suffix that must be rewritten. SetValue
 * then writes from the innermost step outward, passing each holder on as its parent's value.
 * Value-type holders are boxed copies, so changes to them do not reach their parent until the box
 * is stored back.
 */
using System.Reflection;
using System;
using System.Collections.Generic;

namespace ylands {
  public struct ValueHolder {
    /// <summary>
    /// The third argument is the per-step context: a FieldInfo, an array index, a dictionary key,
    /// or unused for collections.
    /// </summary>
    private delegate void ValueSetterDelegate(object holder, object value, object context);

    private static readonly ValueSetterDelegate _setField =
        delegate(object holder, object value, object field) {
        ((FieldInfo) field).SetValue(holder, value);
    };
    
    private static readonly ValueSetterDelegate _setArrayIndex =
        delegate(object holder, object value, object index) {
      ((System.Array) holder).SetValue(value, (int)index);
    };
    
    private static readonly ValueSetterDelegate _addCollectionElement =
        delegate(object holder, object value, object index) {
      ((ylands.persistence.ICollectionAdder)holder).Add(value);
    };
    
    private static readonly ValueSetterDelegate _setDictionaryValue =
        delegate(object holder, object value, object key) {
      ((System.Collections.IDictionary)holder)[key] = value;
    };
    
    public readonly object Holder;
    private readonly ValueSetterDelegate _valueSetter;
    public readonly object _setterContext;
    /// <summary>
    /// True when the holder is a boxed value type, whose changes must be stored back into the step
    /// above it.
    /// </summary>
    public readonly bool _bPropagateHolder;

    private ValueHolder(object holder, ValueSetterDelegate setter,
                        object setterContext) {
      Holder = holder;
      _valueSetter = setter;
      _setterContext = setterContext;
      // Holder must not be null, since GetType is called on it.
      _bPropagateHolder = Holder.GetType().IsValueType;
    }

    /// <summary>
    /// Walks back from the last step and stops at the first step above index 0 whose holder is a
    /// reference type, then returns the chain from there to the end. Example: holders of kinds
    /// class, struct, class, struct give the last two steps. A visited step with no setter throws.
    /// </summary>
    public static ValueHolder[] ExtractMinimal(List<ValueHolder> holderChain) {
      var index = holderChain.Count - 1;
      for (  ; index > 0; --index) {
        var hol = holderChain[index];
        if (hol._valueSetter == null) {
          throw new Exception("cant construct the path");
        }
        var prev = holderChain[index];
        if (!prev._bPropagateHolder) {
          break;
        }
      }
      
      var minimalChain = new ValueHolder[holderChain.Count - index];
      int i = 0;
      while (i < minimalChain.Length) {
        minimalChain[i++] = holderChain[index++];
      }
      return minimalChain;
    }
    
    public static void SetValue(ValueHolder[] holderChain, object value) {
      // Sets the value into the innermost holder, then uses that holder as the value for the step
      // above, up to the first step.
      for (var i = holderChain.Length - 1; i >= 0; i--) {
        holderChain[i].SetValue(value);
        value = holderChain[i].Holder;
      }
    }

    private void SetValue(object value) {
        try {
            _valueSetter(Holder, value, _setterContext); 
        } catch (Exception) {
            throw;
        }
    }

    public static ValueHolder MakeFromField(object holder,
                                            FieldInfo field) {
      return new ValueHolder(holder, _setField, field);
    }

    public static ValueHolder MakeFromArray(Array holder, int index) {
      return new ValueHolder(holder, _setArrayIndex, index);
    }
    
    public static ValueHolder MakeFromCollection(persistence.ICollectionAdder holder) {
      return new ValueHolder(holder, _addCollectionElement, null);
    }
    
    public static ValueHolder MakeFromDictionaryKey(System.Collections.IDictionary holder, object key) {
      return new ValueHolder(holder, _setDictionaryValue, key);
    }
  }
}
