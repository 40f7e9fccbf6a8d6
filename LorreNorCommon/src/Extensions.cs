/*
 * General helpers for running an action over a sequence, comparing SecureString contents, and
 * case-insensitive literal text replacement.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;

namespace LorreNor.Common
{
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T element in source)
                action(element);
        }

        /// <summary>
        /// Copies each SecureString to an unmanaged BSTR and reads the byte length stored in the
        /// four bytes before each pointer. It then compares the strings byte by byte; a length
        /// mismatch or any differing byte returns false.
        /// </summary>
        public static bool IsEqualTo(this SecureString ss1, SecureString ss2)
        {
            IntPtr bstr1 = IntPtr.Zero;
            IntPtr bstr2 = IntPtr.Zero;
            try
            {
                bstr1 = Marshal.SecureStringToBSTR(ss1);
                bstr2 = Marshal.SecureStringToBSTR(ss2);
                int length1 = Marshal.ReadInt32(bstr1, -4);
                int length2 = Marshal.ReadInt32(bstr2, -4);
                if (length1 == length2)
                {
                    for (int x = 0; x < length1; ++x)
                    {
                        byte b1 = Marshal.ReadByte(bstr1, x);
                        byte b2 = Marshal.ReadByte(bstr2, x);
                        if (b1 != b2) return false;
                    }
                }
                else return false;
                return true;
            }
            finally
            {
                // Both buffers are zeroed and freed even on an early return or a throw; a pointer
                // still at Zero was never allocated and is skipped.
                if (bstr2 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr2);
                if (bstr1 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr1);
            }
        }

        public static string ReplaceCaseInsensitiveFind(this string str, string findMe, string newValue)
        {
            // findMe is escaped so it matches literally. In newValue, each $ followed by digits
            // gains another $: "$5 off" becomes "$$5 off", which Regex.Replace writes out as the
            // literal "$5 off" rather than treating it as a group reference.
            return Regex.Replace(str, Regex.Escape(findMe), Regex.Replace(newValue, @"\$[0-9]+", @"$$$0"), RegexOptions.IgnoreCase);
        }
    }
}
