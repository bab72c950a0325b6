/*
 * Thrown when an image file fails the checks on its header or layout.
 */
using System;

namespace EmuDisk
{
    public class DiskImageFormatException : Exception
    {
        public DiskImageFormatException()
            : base()
        {
        }
    }
}
