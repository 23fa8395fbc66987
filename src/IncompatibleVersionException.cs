/*
 * Exception that carries only a message, with no extra data.
 */
using System;

public class IncompatibleVersionException: Exception
{
    public IncompatibleVersionException(string message) : base(message) { }
}
