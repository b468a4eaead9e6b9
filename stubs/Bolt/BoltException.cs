// Stand-in for the middleware's BoltException.
using System;

public class BoltException : Exception
{
    public BoltException(string message) : base(message) { }
    public BoltException(string format, params object[] args) : base(string.Format(format, args)) { }
}
