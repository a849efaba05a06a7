/*
 * Exception subclass that only passes its message to the base Exception.
 */
using System;

namespace RalvaLia.DataProviders
{
    public class LoginTimeoutException : Exception
    {
        public LoginTimeoutException(string msg) : base(msg) { }
    }
}
