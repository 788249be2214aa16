/*
 * Defines the exception thrown when a 7-Zip extraction times out or fails.
 */
namespace SevenZip
{
    using System;

    public class SevenZipException : Exception
    {
        public SevenZipException(string message) : base(message)
        {
        }
    }
}
