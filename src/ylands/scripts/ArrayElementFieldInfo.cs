/*
 * Exposes one slot of an array field through IYFieldInfo, so a single element can be edited like a
 * field. Reads and writes go to whatever array the field holds at the time, at the fixed index
 * ArrayID, so that index must still be in range after the array is replaced. FullIdentifier
 * appends the index to the parent identifier, so parent "root.items" and index 2 give
 * "root.items[2]".
 */
using System;
using System.Reflection;
namespace ylands.scripts {
	public class ArrayElementFieldInfo : IYFieldInfo {
		
		public const char IdentifierDivider = '.';
		
		public object GetValue(object parentObject) {
			Array tmp = (Array)m_FieldInfo.GetValue(parentObject);
			return tmp.GetValue(m_ArrayID);
		}

		public void SetValue(object parentObject, object value) {
			Array tmp = (Array)m_FieldInfo.GetValue(parentObject);
			// Writes into the existing array; the field keeps the same array object.
			tmp.SetValue(value, m_ArrayID);
		}

		public Type FieldType {
			get {
				return m_FieldInfo.FieldType.GetElementType();
			}
		}

		public string Name {
			get {
				// The name is just the index, such as "2".
				return m_ArrayID.ToString();
			}
		}

		public string Description {
			get {
				return string.Empty;
			}
		}

		public int ArrayID {
			get {
				return m_ArrayID;
			}
		}

		public MemberInfo Info {
			get {
				return m_FieldInfo;
			}
		}

		public string FullIdentifier {
			get {
				return string.Format("{0}[{1}]", m_ParentIdentifier, m_ArrayID);
			}
		}

		int m_ArrayID;
		FieldInfo m_FieldInfo;
		string m_ParentIdentifier;

		public ArrayElementFieldInfo(FieldInfo fieldInfo, int arrayID, string parentIdentifier) {
			m_FieldInfo = fieldInfo;
			m_ArrayID = arrayID;
			m_ParentIdentifier = parentIdentifier;
		}
	}
}
