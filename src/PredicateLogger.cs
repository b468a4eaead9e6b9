/*
 * Logs to the Unity console only while Enabled is set; the flag is static per closed type, so each
 * T is switched on separately and starts off false.
 */
using UnityEngine;

public class PredicateLogger<T>
{
    public static bool Enabled;

    public static void Info(string message)
    {
        if (Enabled)
        {
            Debug.Log(message);
        }
    }

    /// <summary>
    /// The generic arguments stay unboxed until the enabled branch passes them for formatting.
    /// </summary>
    public static void Info<U>(string format, U arg)
    {
        if (Enabled)
        {
            Debug.LogFormat(format, arg);
        }
    }

    public static void Info<U ,V>(string format, U arg0, V arg1)
    {
        if (Enabled)
        {
            Debug.LogFormat(format, arg0, arg1);
        }
    }

    public static void Info<U, V, W>(string format, U arg0, V arg1, W arg2)
    {
        if (Enabled)
        {
            Debug.LogFormat(format, arg0, arg1, arg2);
        }
    }
    public static void Info<U, V, W, X>(string format, U arg0, V arg1, W arg2, X arg3)
    {
        if (Enabled)
        {
            Debug.LogFormat(format, arg0, arg1, arg2, arg3);
        }
    }
}
