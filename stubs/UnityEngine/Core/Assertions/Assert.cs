// Stand-in for the engine (UnityEngine.Assertions.Assert): a failed assertion throws AssertionException.
using System;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) throw new AssertionException("Value was False" + (message != null ? "\n" + message : ""));
        }
    }

    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message) { }
    }
}
