/*
 * Exposes a reflected field through IYFieldInfo, reading and writing it directly on the given
 * object. Name and Description come from the script translation table keyed by the field. Without
 * a translation they fall back to the field's Script attribute, upper-cased and prefixed with '_'.
 * When there is no attribute either, they are an empty string.
 */
using System;
using System.Reflection;

namespace ylands.scripts {
	public class SystemFieldInfo : IYFieldInfo {
		public object GetValue(object parentObject) {
			return m_FieldInfo.GetValue(parentObject);
		}

		public void SetValue(object parentObject, object value) {
			m_FieldInfo.SetValue(parentObject, value);
		}

		public Type FieldType {
			get {
				return m_FieldInfo.FieldType;
			}
		}

		public MemberInfo Info {
			get {
				return m_FieldInfo;
			}
		}

		public string Name {
			get {
				return GetTranslatedText(ScriptUtil.StringType.Name);
			}
		}

		private string GetTranslatedText(ScriptUtil.StringType stringType) {
			bool found;
			// found tells whether the translation table has an entry for this field and string
			// type.
			string tr = g.LangManager.GetScriptTr(ScriptUtil.GetTranslatableFieldStringID(m_FieldInfo, stringType), out found);
			if (!found) {
				var attribute = m_FieldInfo.GetAttribute<ScriptAttribute>(false);
				if (attribute != null) {
					switch (stringType) {
					case ScriptUtil.StringType.Name: return "_" + attribute.Name.ToUpper();
					case ScriptUtil.StringType.Description:
						// An empty description stays empty rather than becoming a lone "_".
						return attribute.Description == string.Empty ? string.Empty : "_" + attribute.Description.ToUpper();
					}
				}
				// With no translation and no Script attribute, the text is empty.
				return string.Empty;
			}
			return tr;
		}

		public string Description {
			get {
				return GetTranslatedText(ScriptUtil.StringType.Description);
			}
		}

		public string FullIdentifier {
			get {
				// Dotted path: parent "root" and field "speed" give "root.speed".
				return string.Format("{0}.{1}", m_ParentIdentifier, m_FieldInfo.Name);
			}
		}

		FieldInfo m_FieldInfo;
		string m_ParentIdentifier;

		public SystemFieldInfo(FieldInfo fieldInfo, string parentIdentifier) {
			m_FieldInfo = fieldInfo;
			m_ParentIdentifier = parentIdentifier;
		}
	}
}
