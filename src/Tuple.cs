/*
 * Supplies minimal two- and three-element value-type tuples with public fields, named accessors
 * and positional access through ITuple, plus Create helpers that infer the type arguments. Being
 * structs, they are copied on assignment, so writing through ITuple to a boxed tuple changes only
 * the box.
 */
using System;

public static class Tuple {
    public static Tuple<T,V> Create<T,V>(T t, V v) {
	return new Tuple<T,V>(t, v);
    }

    public static Tuple<T,U,V> Create<T,U,V>(T t, U u, V v) {
	return new Tuple<T,U,V>(t, u, v);
    }
}

public struct Tuple<T,V> : ITuple {
    public T _1;
    public V _2;
    
    public Tuple(T t, V v) { _1 = t; _2 = v; }
    public T first  { get { return _1; } set { _1 = value; } }
    public V second { get { return _2; } set { _2 = value; } }
    
    int ITuple.Size { get { return 2; } }
    /// <summary>
    /// Position 0 maps to _1 and 1 to _2, and any other position throws; the setter casts, so a
    /// value of the wrong type throws InvalidCastException.
    /// </summary>
    object ITuple.this[int pos] {
	get {
	    if (pos == 0) return _1;
	    else if (pos == 1) return _2;
	    else throw new ArgumentOutOfRangeException("pos");
	}
	set {
	    if (pos == 0) _1 = (T)value;
	    else if (pos == 1) _2 = (V)value;
	    else throw new ArgumentOutOfRangeException("pos");
	}
    }

    public override string ToString () {
	// Calls ToString on each field directly, so a null reference-type field throws here.
	return String.Format("({0}, {1})", _1.ToString(), _2.ToString());
    }
}


public struct Tuple<T,V,U> : ITuple {
    public T _1;
    public V _2;
    public U _3;
    public Tuple(T t, V v, U u) { _1 = t; _2 = v; _3 = u; }
    
    int ITuple.Size { get { return 3; } }
    object ITuple.this[int pos] {
	get {
	    if (pos == 0)      return _1;
	    else if (pos == 1) return _2;
	    else if (pos == 2) return _3;
	    else throw new ArgumentOutOfRangeException("pos");
	}
	set {
	    if (pos == 0)      _1 = (T)value;
	    else if (pos == 1) _2 = (V)value;
	    else if (pos == 2) _3 = (U)value;
	    else throw new ArgumentOutOfRangeException("pos");
	}
    }

    public override string ToString () {
	return String.Format("({0}, {1}, {2})", 
			     _1.ToString(), _2.ToString(), _3.ToString());
    }
}
