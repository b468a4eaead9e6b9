using ylands.scripts;
using System.Reflection;

namespace ylands.scripts
{
    /// <summary>
    /// Access public fields via meta data
    /// </summary>
    public interface IYFieldInfo
    {
        /// <summary>
        /// Get field value of parent objects
        /// </summary>
        /// <param name="parentObject">Parent object of field</param>
        object GetValue(object parentObject);
        /// <summary>
        /// Sets the field on the parent object.
        /// </summary>
        void SetValue(object parentObject, object value);
        System.Type FieldType { get; }
        string Name { get; }
        string Description { get; }
        /// <summary>
        /// Reflection member behind the field.
        /// </summary>
        MemberInfo Info { get; }

        /// <summary>
        /// Identifier that includes more than Name.
        /// </summary>
        string FullIdentifier { get; }
    }
}
