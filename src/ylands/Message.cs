using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using ylands.mp;
using ylands.persistence;



namespace ylands {
/**
Base for networking messages.

 * Subclass must implement DoSerialize/Deserialize
 * 
 * Subclass must have constructor that takes no params
 * 
 * All concrete subclasses must have unique name
 * If you change packet and don't want to break backwards compatibility, create
 * new packet name
 * 
 * Packet type code is assigned based on alphabetical order of class names ->
 * if you want to break backwards compatibility, create new packet name
 * 
 * Never reuse packet name (you can repurpose it, but you can never reuse the same name)
 */
public abstract class Message {

	protected Message() {
		// The static constructor runs before the first instance is built, so every concrete
		// message type loaded by then already has a code here.
		MessageTypeCode = _typeToCode[GetType()];
	}

	/**
	 * Maps messages to their codes.
	 */
	public readonly int MessageTypeCode;

	protected static readonly Dictionary<Type, int> _typeToCode = new Dictionary<Type, int>();
	protected static readonly Dictionary<Type, Action<Message,BinarySerializer>> _typeToSerializer = new Dictionary<Type, Action<Message, BinarySerializer>>();
	protected static readonly Func<Message>[] _codeToConstructor;	
	
	/** Constructs message info. It's all static structures, just initialized lazily */
	static Message() {
		// Get list of all assemblies in the current AppDomain
		var types = new List<Type>();
		var baseType = typeof(Message);
		// Every loaded assembly is scanned, so message types from any assembly get a code. Only
		// assemblies loaded at the moment this static constructor first runs are included.
		foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
			foreach (var type in assembly.GetLoadableTypes()) {
				if (baseType.IsAssignableFrom(type) && !type.IsAbstract) {
					types.Add(type);
				}
			}
		}

		// Codes are the positions in this list sorted by full type name. Both ends must therefore
		// have the same set of message type names to agree on codes. Adding a type whose name
		// sorts first moves every other code up by one.
		types.SortBy(x => x.FullName);

		_codeToConstructor = new Func<Message>[types.Count];
		for (int i = 0; i < types.Count; ++i) {
			// Codes are dense, 0 to Count-1, and double as indexes into _codeToConstructor.
			_typeToCode[types[i]] = i;
			// Find method called Create
			var mi = types[i].GetMethod("Create",
				BindingFlags.Static | BindingFlags.Public);
			if (mi != null && baseType.IsAssignableFrom(mi.ReturnType)
				&& mi.GetParameters().Length == 0) {
				// found creator method
				_codeToConstructor[i] =
					System.Linq.Expressions.Expression.Lambda<Func<Message>>(
						System.Linq.Expressions.Expression.Call(mi),
						new System.Linq.Expressions.ParameterExpression[] {}).Compile();
			} else {
				// Use default constructor
				_codeToConstructor[i] =
					System.Linq.Expressions.Expression.Lambda<Func<Message>>(
						  System.Linq.Expressions.Expression.New(types[i]),
							new System.Linq.Expressions.ParameterExpression[] {}).Compile();
			}
		}
	}		 

	/** Serialize content data */
	protected virtual void DoSerialize(BinarySerializer s) {
		Debug.LogErrorFormat("Implement serialization for {0}", GetType().Name);
	}
	
	/** Deserialize content data */
	protected virtual void DoDeserialize(BinaryDeserializer d) {
		Debug.LogErrorFormat("Implement deserialization for {0}", GetType().Name);
	}

	public void Write(BinarySerializer s) {
		int code;
		if (!_typeToCode.TryGetValue(GetType(), out code)) {
			Debug.LogErrorFormat("Message '{0}' not registered", GetType());
		}
		// The type code takes exactly one byte, and Read reads one byte back before the payload.
		s.Write((byte)code);
		DoSerialize(s);
	}

	public static Message Read(BinaryDeserializer d) {
		int code = d.ReadByte();
		// A code with no constructor means the peer has a different set of message types or the
		// data is damaged. It is rejected before any object is built.
		if (code < 0 || code >= _codeToConstructor.Length) {
			throw new FormatException(string.Format("Unknown message type code {0}", code));
		}
		// The instance is created empty and then filled by DoDeserialize, which is why subclasses
		// need a usable parameterless constructor.
		var packet = _codeToConstructor[code]();
		packet.DoDeserialize(d);
		return packet;
	}

	public override string ToString() {
		return SerializeToString(this);
	}
	
	[AttributeUsage(AttributeTargets.Property)]
	protected class NotPlayload : Attribute { }

	static Dictionary<Type, Methods> _methodCache = new Dictionary<Type, Methods>();
	struct Methods {
		public Func<Message, string> ToStringImpl;
	}

	public static string SerializeToString(Message cmd) {
		Methods m;
		var type = cmd.GetType();
		// The string formatter is built by reflection once per type and then reused from the
		// cache.
		if (!_methodCache.TryGetValue(type, out m) || m.ToStringImpl == null) {
			var members =
				from pi in
					from x in type.GetMembers(BindingFlags.Instance | BindingFlags.Public)
					where x is PropertyInfo && ((PropertyInfo) x).CanWrite
						&& !x.HasAttribute<NotPlayload>()
					select x
				select Tuple.Create(pi, pi.Name.SetCharacterAt(0, Char.ToLower(pi.Name[0])));
			m.ToStringImpl = ReflectionUtil.CompileToStringImplementationSlow<Message>(type, members);
			_methodCache[type] = m;
		}
		return m.ToStringImpl(cmd);
	}

	public static int GetMessageTypeCode(Type messageType) {
		// Only concrete Message types have an entry. Any other type throws from the dictionary
		// lookup.
		return _typeToCode[messageType];
	}
}

}
