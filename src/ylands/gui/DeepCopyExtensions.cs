using System;
using System.Reflection;
using ylands.scripts;

namespace ylands.gui {
	/// <summary>
	/// Deep copies of the values a game logic panel edits, so that a cloned array entry can be edited apart from the
	/// entry it was cloned from.
	/// </summary>
	public static class DeepCopyExtensions {
		/// <summary>
		/// Copyable script objects clone themselves; arrays and plain script classes (e.g. an answer of a question)
		/// are copied member by member; numbers, text, definitions and engine objects are kept as they are.
		/// </summary>
		public static object MakeDeepCopy(this object source) {
			if (source is IDeepCopyable) {
				return ((IDeepCopyable)source).DeepClone();
			}
			Array array = source as Array;
			if (array != null) {
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) {
					copy.SetValue(array.GetValue(i).MakeDeepCopy(), i);
				}
				return copy;
			}
			Type type = source == null ? null : source.GetType();
			if (type == null || !type.IsClass || type == typeof(string) || source is UnityEngine.Object || source is DataDefinition
				|| type.GetConstructor(Type.EmptyTypes) == null) {
				return source;
			}
			object clone = Activator.CreateInstance(type);
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				field.SetValue(clone, field.GetValue(source).MakeDeepCopy());
			}
			return clone;
		}
	}
}
