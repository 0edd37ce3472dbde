using System;

namespace SharpVision
{
    /// <summary>
    /// Exception thrown by SharpVision when an operation cannot be performed on its arguments.
    /// </summary>
    public class SharpVisionException : Exception
    {
        /// <summary>
        /// Only a message is kept; there is no inner exception.
        /// </summary>
        public SharpVisionException(string message)
            : base(message)
        { }
    }
}
