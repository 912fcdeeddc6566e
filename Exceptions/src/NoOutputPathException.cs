/*
 * Exception type whose only constructor requires a message, handed to the base Exception.
 */
using System;

namespace Exceptions
{
    public class NoOutputPathException : Exception
    {
        public NoOutputPathException(string msg)
            : base(msg)
        {
        }
    }
}
