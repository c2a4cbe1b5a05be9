/*
 * Wraps three exports of a native library reached through P/Invoke: two return identifier strings
 * and one checks a license against those identifiers and a version. Each call gets back an
 * unmanaged ANSI string pointer, copies it into a managed string, and frees the native buffer in a
 * finally block with FreeCoTaskMem. The callers of this code are meant to read the two identifiers
 * through HardwareId and ZeroId and then hand them to CheckLicense. The two getters turn load and
 * runtime failures into exceptions with a text from StringTable. CheckLicense instead reports such
 * failures as a dictionary with entries under the keys Text120 and Text122.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Support;

namespace Common
{
    internal class LicenseClient
    {
        /// <summary>
        /// The library path is relative, so where the library is found depends on the process's
        /// working directory and the DLL search order.
        /// </summary>
        [DllImport("Data\\Launcher\\Engine\\ValleLorUtils.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "GetHardwareId")]
        private static extern IntPtr GetHardwareIdNative();

        [DllImport("Data\\Launcher\\Engine\\ValleLorUtils.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "GetZeroId")]
        private static extern IntPtr GetZeroIdNative();

        /// <summary>
        /// The three strings are marshalled as null-terminated ANSI buffers that live only for the
        /// length of the call.
        /// </summary>
        [DllImport("Data\\Launcher\\Engine\\ValleLorUtils.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CheckLicense_TCP")]
        private static extern IntPtr CheckLicenseNative([MarshalAs(UnmanagedType.LPStr)] string zeroId, [MarshalAs(UnmanagedType.LPStr)] string hardwareId, [MarshalAs(UnmanagedType.LPStr)] string version);

        /// <summary>
        /// Returns null when the native call gives a null pointer. Otherwise it returns a managed
        /// copy of the native string.
        /// </summary>
        public static string HardwareId()
        {
            IntPtr intPtr = IntPtr.Zero;
            try
            {
                intPtr = GetHardwareIdNative();
                if (intPtr == IntPtr.Zero)
                {
                    return null;
                }
                // PtrToStringAnsi copies the bytes up to the first null byte before the finally
                // block frees the buffer, so the returned string stays valid after the free.
                return Marshal.PtrToStringAnsi(intPtr);
            }
            catch (DllNotFoundException ex)
            {
                // The specific catches come before the general one, so a missing library or a
                // wrong-bitness image gets its own message instead of the wrapped generic one.
                throw new Exception(StringTable.Text169(), ex);
            }
            catch (BadImageFormatException ex2)
            {
                throw new Exception(StringTable.Text170(), ex2);
            }
            catch (Exception ex4)
            {
                throw new Exception(StringTable.Text171() + ex4.Message, ex4);
            }
            finally
            {
                // Freeing with FreeCoTaskMem requires the native side to allocate its result with
                // the COM task allocator; the pointer check skips the free when nothing was
                // returned.
                if (intPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(intPtr);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as HardwareId and differs only in the export it calls and the
        /// message text for unexpected errors.
        /// </summary>
        public static string ZeroId()
        {
            IntPtr intPtr = IntPtr.Zero;
            try
            {
                intPtr = GetZeroIdNative();
                if (intPtr == IntPtr.Zero)
                {
                    return null;
                }
                return Marshal.PtrToStringAnsi(intPtr);
            }
            catch (DllNotFoundException ex)
            {
                throw new Exception(StringTable.Text169(), ex);
            }
            catch (BadImageFormatException ex2)
            {
                throw new Exception(StringTable.Text170(), ex2);
            }
            catch (Exception ex4)
            {
                throw new Exception(StringTable.Text172() + ex4.Message, ex4);
            }
            finally
            {
                if (intPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(intPtr);
                }
            }
        }

        /// <summary>
        /// Blank identifiers throw ArgumentException before any native call. After that, every
        /// outcome is returned as a dictionary and none is thrown.
        /// </summary>
        public static Dictionary<string, string> CheckLicense(string zeroId, string hardwareId, string version = "1.0")
        {
            if (string.IsNullOrWhiteSpace(zeroId))
            {
                throw new ArgumentException(StringTable.Text173(), StringTable.Text174());
            }
            if (string.IsNullOrWhiteSpace(hardwareId))
            {
                throw new ArgumentException(StringTable.Text175(), StringTable.Text176());
            }
            // Only null is replaced; an empty or whitespace-only version string is passed through
            // unchanged.
            if (version == null)
            {
                version = StringTable.Text177();
            }
            IntPtr intPtr = IntPtr.Zero;
            try
            {
                intPtr = CheckLicenseNative(zeroId, hardwareId, version);
                // A null pointer and a blank string produce the same Text120 value but different
                // Text122 texts, so callers can tell the two cases apart.
                if (intPtr == IntPtr.Zero)
                {
                    return new Dictionary<string, string>
                    {
                        { StringTable.Text120(), StringTable.Text178() },
                        { StringTable.Text122(), StringTable.Text179() }
                    };
                }
                string text = Marshal.PtrToStringAnsi(intPtr);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return new Dictionary<string, string>
                    {
                        { StringTable.Text120(), StringTable.Text178() },
                        { StringTable.Text122(), StringTable.Text180() }
                    };
                }
                try
                {
                    // A JSON literal null deserializes to null, and the ?? operator replaces it
                    // with the Text181 fallback.
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(text) ?? new Dictionary<string, string>
                    {
                        { StringTable.Text120(), StringTable.Text178() },
                        { StringTable.Text122(), StringTable.Text181() }
                    };
                }
                catch (JsonException)
                {
                    // If the typed parse throws, the text is read again with object values so that
                    // at least the Text122 entry can be kept as text.
                    try
                    {
                        Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(text);
                        // A missing Text122 key or a null dictionary gives Text182, and a present
                        // key with a null value gives Text183.
                        string value = ((dictionary == null || !dictionary.ContainsKey(StringTable.Text122())) ? StringTable.Text182() : (dictionary[StringTable.Text122()]?.ToString() ?? StringTable.Text183()));
                        return new Dictionary<string, string>
                        {
                            { StringTable.Text120(), StringTable.Text178() },
                            { StringTable.Text122(), value }
                        };
                    }
                    catch
                    {
                        return new Dictionary<string, string>
                        {
                            { StringTable.Text120(), StringTable.Text178() },
                            { StringTable.Text122(), StringTable.Text182() }
                        };
                    }
                }
            }
            catch (DllNotFoundException)
            {
                // A missing library is reported with the same Text169 text that HardwareId and
                // ZeroId put in their thrown exceptions.
                return new Dictionary<string, string>
                {
                    { StringTable.Text120(), StringTable.Text178() },
                    { StringTable.Text122(), StringTable.Text169() }
                };
            }
            catch (BadImageFormatException)
            {
                return new Dictionary<string, string>
                {
                    { StringTable.Text120(), StringTable.Text178() },
                    { StringTable.Text122(), StringTable.Text184() }
                };
            }
            catch (Exception ex4)
            {
                // Any other failure, marshalling included, is caught here, and the exception's
                // message is appended to the Text185 prefix.
                return new Dictionary<string, string>
                {
                    { StringTable.Text120(), StringTable.Text178() },
                    { StringTable.Text122(), StringTable.Text185() + ex4.Message }
                };
            }
            finally
            {
                // This runs after any of the returns above, including the JSON fallbacks, so the
                // buffer is freed once on every path that received one.
                if (intPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(intPtr);
                }
            }
        }
    }
}
