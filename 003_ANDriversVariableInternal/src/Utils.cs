using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AN.Drivers.Variable.Internal
{
    /// <summary>
    /// Conversions shared by the commands: checksums, payload text, worklist name bytes and unix time.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Download chunks are checked on their Base64 text: the sum of its character codes.
        /// </summary>
        public static int CalculateChecksum(string base64Payload)
        {
            return base64Payload == null ? 0 : base64Payload.Sum(c => (int)c);
        }

        /// <summary>
        /// Firmware and worklist-name transfers are checked on their bytes: the sum of the byte values.
        /// </summary>
        public static int CalculateChecksum(IEnumerable<byte> bytes)
        {
            return bytes.Sum(b => (int)b);
        }

        /// <summary>
        /// A DFU chunk travels as Base64 text, like the download payloads.
        /// </summary>
        public static string ConvertToPayload(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Worklist names as ASCII bytes, each name ended by a zero byte.
        /// </summary>
        public static IEnumerable<byte> ConvertToBytes(IEnumerable<string> names)
        {
            return names.SelectMany(name => Encoding.ASCII.GetBytes(name).Concat(new byte[] { 0 })).ToList();
        }

        public static DateTime UnixTimeStampToUtcDateTime(long unixTimeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).UtcDateTime;
        }

        public static long DateTimeToUnixTimeStamp(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        /// <summary>
        /// "main:sub"; the web client splits the firmware version on ':'.
        /// </summary>
        public static string FirmwareStringFromMainSub(string main, string sub)
        {
            return $"{main}:{sub}";
        }
    }
}
