/*
 * Signals that supplied parameter names and values resolve to different lengths.
 */
using System;

namespace MicroDal
{
    public class NameValueMismatchException : ArgumentException
    {
        public NameValueMismatchException() : base("Names and values not resolving to same length")
        { }
    }
}
