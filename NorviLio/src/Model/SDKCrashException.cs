/*
 * An exception that carries only a message, passed unchanged to the base Exception.
 */
using System;

namespace NorviLio.Model
{
    public class SDKCrashException : Exception
    {
        public SDKCrashException(string message) : base(message)
        {
        }
    }
}
