/*
 * Marks a class, including subclasses, with one Type value that is read back through the Type
 * field.
 */
using System;

namespace ylands
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ActionPayloadTypeAttribute : Attribute
    {
        public Type Type;

        public ActionPayloadTypeAttribute(Type type)
        {
            Type = type;
        }
    }
}
