using System;
using System.Text;

namespace EmuDisk
{
    /// <summary>
    /// Helpers for byte arrays, names and OS-9 dates.
    /// </summary>
    static class Extensions
    {
        public static byte[] Initialize(this byte[] Data, byte Value)
        {
            for (int i = 0; i < Data.Length; i++)
                Data[i] = Value;
            return Data;
        }

        /// <summary>
        /// Copies Data in at Offset; only what fits in the array is copied.
        /// </summary>
        public static void Replace(this byte[] Target, int Offset, byte[] Data)
        {
            int count = Math.Min(Data.Length, Target.Length - Offset);
            if (count > 0)
                Array.Copy(Data, 0, Target, Offset, count);
        }

        /// <summary>
        /// Returns Count bytes from Offset; bytes past the end of the array are 0.
        /// </summary>
        public static byte[] Subset(this byte[] Data, int Offset, int Count)
        {
            byte[] result = new byte[Count];
            int count = Math.Min(Count, Data.Length - Offset);
            if (count > 0)
                Array.Copy(Data, Offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Returns a copy longer by Count zero bytes.
        /// </summary>
        public static byte[] Expand(this byte[] Data, int Count)
        {
            byte[] result = new byte[Data.Length + Count];
            Array.Copy(Data, result, Data.Length);
            return result;
        }

        /// <summary>
        /// The name in ASCII with bit 7 set on its last character, zero-padded or cut to Length.
        /// </summary>
        public static byte[] ToTerminatedByteArray(this string Text, int Length)
        {
            byte[] result = new byte[Length];
            result.Replace(0, Encoding.ASCII.GetBytes(Text));
            int last = Math.Min(Text.Length, Length) - 1;
            if (last >= 0)
                result[last] |= 0x80;
            return result;
        }

        /// <summary>
        /// True when every byte is printable ASCII, CR, LF or tab.
        /// </summary>
        public static bool IsASCII(this byte[] Data)
        {
            foreach (byte b in Data)
                if ((b < 0x20 || b > 0x7E) && b != 0x0D && b != 0x0A && b != 0x09)
                    return false;
            return true;
        }

        /// <summary>
        /// OS-9 dates hold the year as years since 1900; a date that is not valid reads as
        /// 1 January 1900.
        /// </summary>
        public static DateTime ToDateTime3(this byte[] Data)
        {
            return ToDateTime(Data[0], Data[1], Data[2], 0, 0);
        }

        public static DateTime ToDateTime5(this byte[] Data)
        {
            return ToDateTime(Data[0], Data[1], Data[2], Data[3], Data[4]);
        }

        private static DateTime ToDateTime(int Year, int Month, int Day, int Hour, int Minute)
        {
            try
            {
                return new DateTime(1900 + Year, Month, Day, Hour, Minute, 0);
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DateTime(1900, 1, 1);
            }
        }

        public static byte[] ToByteArray3(this DateTime Date)
        {
            return new byte[] { (byte)(Date.Year - 1900), (byte)Date.Month, (byte)Date.Day };
        }

        public static byte[] ToByteArray5(this DateTime Date)
        {
            return new byte[] { (byte)(Date.Year - 1900), (byte)Date.Month, (byte)Date.Day, (byte)Date.Hour, (byte)Date.Minute };
        }
    }
}
