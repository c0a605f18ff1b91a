/*
 * Exception type with no data, signalling a failed database login.
 */
using System;

namespace DBDiagnose
{
    // Login Failed
    internal sealed class LoginFailedException : Exception
    {
        public LoginFailedException()
        {
        }
    }
}
