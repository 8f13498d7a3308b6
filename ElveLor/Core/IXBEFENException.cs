using System;

namespace ElveLor.Core
{
    /// <summary>
    /// A failure of the client's own operations, with the code that tells callers what failed.
    /// </summary>
    public class IXBEFENException : Exception
    {
        public IXBEFENException(string message, Exception innerException, IXBEFENErrorCode errorCode)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public IXBEFENErrorCode ErrorCode { get; private set; }
    }
}
