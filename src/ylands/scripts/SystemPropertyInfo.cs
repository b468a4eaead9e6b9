/*
 * Exposes a reflected property through IYFieldInfo. Reads and writes call its getter and setter
 * with a null index argument. Names and descriptions come from the script translation table, and
 * fall back to the Script attribute text upper-cased with a leading '_', or to an empty string.
 */
using System;
using System.Reflection;

namespace ylands.scripts {
	public class SystemPropertyInfo : IYFieldInfo {
		public object GetValue(object parentObject) {
			return m_PropertyInfo.GetValue(parentObject, null);
		}

		public void SetValue(object parentObject, object value) {
			m_PropertyInfo.SetValue(parentObject, value, null);
		}

		public Type FieldType {
			get {
				return m_PropertyInfo.PropertyType;
			}
		}

		public string Name {
			get {
				return GetTranslatedText(ScriptUtil.StringType.Name);
			}
		}

		private string GetTranslatedText(ScriptUtil.StringType stringType) {
			bool found;
			// found tells whether the translation table has an entry for this property and string
			// type.
			string tr = g.LangManager.GetScriptTr(ScriptUtil.GetTranslatableFieldStringID(m_PropertyInfo, stringType), out found);

			if (!found) {
				var attribute = m_PropertyInfo.GetAttribute<ScriptAttribute>(false);
				if (attribute != null) {
					switch (stringType) {
					case ScriptUtil.StringType.Name:
						// The '_' prefix makes SetElementDescription show the fallback without
						// adding spaces.
						return "_" + attribute.Name.ToUpper();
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

		public MemberInfo Info {
			get {
				return m_PropertyInfo;
			}
		}

		public string FullIdentifier {
			get {
				// Dotted path built from the parent identifier and the property's own name, for
				// example "root.speed".
				return string.Format("{0}.{1}", m_ParentIdentifier, m_PropertyInfo.Name);
			}
		}

		PropertyInfo m_PropertyInfo;
		string m_ParentIdentifier;

		public SystemPropertyInfo(PropertyInfo propertyInfo, string parentIdentifier) {
			m_PropertyInfo = propertyInfo;
			m_ParentIdentifier = parentIdentifier;
		}
	}
}
