/*
 * Builds dotted string keys for script enums, fields and classes from reflection data, ending in
 * Name or Description according to StringType. Only the simple type name is used, without its
 * namespace. For example, a field Speed declared in class Boat with StringType.Description gives
 * scripts.field.Boat.Speed.Description, and class keys leave out the member part, as in
 * scripts.class.Boat.Name.
 */
using System;
using System.Reflection;
using ylands;
using ylands.mp;
using Debug = UnityEngine.Debug;

namespace ylands {
    public static class ScriptUtil {
        public enum StringType {
            Name, Description
        }

        public static string GetTranslatableEnumStringID(FieldInfo fieldInfo, StringType type) {
            return string.Format("scripts.enum.{0}.{1}.{2}", fieldInfo.DeclaringType.Name, fieldInfo.Name, type.ToString());
        }

        public static string GetTranslatableFieldStringID(PropertyInfo propertyInfo, StringType type) {
            return string.Format("scripts.field.{0}.{1}.{2}", propertyInfo.DeclaringType.Name, propertyInfo.Name, type.ToString());
        }

        public static string GetTranslatableFieldStringID(FieldInfo fieldInfo, StringType type) {
            return string.Format("scripts.field.{0}.{1}.{2}", fieldInfo.DeclaringType.Name, fieldInfo.Name, type.ToString());
        }

        public static string GetTranslatableClassStringID(Type fieldType, StringType type) {
            return string.Format("scripts.class.{0}.{1}", fieldType.Name, type.ToString());
        }
    }
}
