using System;
using System.Reflection;

namespace ylands
{
    /// <summary>
    /// Checks used when collecting tagged deserializer methods: whether a method has the same
    /// signature as a delegate's, and whether a type declares its own override of a method.
    /// </summary>
    public static class ReflectionExts
    {
        /// <summary>
        /// True when both methods return the same type and take the same parameter types in the
        /// same order (by-ref-ness included).
        /// </summary>
        public static bool SignatureMatches(this MethodInfo method, MethodInfo expected)
        {
            return method.HasSignature(expected.ReturnType, Array.ConvertAll(expected.GetParameters(), p => p.ParameterType));
        }

        /// <summary>
        /// True when the type itself declares the instance method with these parameter types
        /// (public or not), rather than inheriting it.
        /// </summary>
        public static bool OverridesMethod(this Type type, string name, Type[] parameterTypes)
        {
            var method = type.GetMethod(name,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, parameterTypes, null);
            return method != null;
        }
    }
}
