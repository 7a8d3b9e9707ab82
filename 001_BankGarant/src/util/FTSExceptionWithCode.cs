/*
 * Exception carrying a string error code in the public ErrorCode field alongside its message.
 */
using System;

namespace CourierPluginBank.util
{
    public class FTSExceptionWithCode : Exception
    {
        public string ErrorCode;

        public FTSExceptionWithCode(string msg, string errCode)
            : base(msg)
        {
            ErrorCode = errCode;
        }
    }
}
