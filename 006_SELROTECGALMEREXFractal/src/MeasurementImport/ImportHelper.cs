/*
 * Shared helpers for the importers. One parses date text against two fixed day-first layouts, and
 * the other reads every text line of a stream into a list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    public static class ImportHelper
    {
        private const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss";
        private const string DateTimeFormat2 = "dd/MM/yyyy h:mm:ss tt";

        /// <summary>
        /// The two layouts are tried in order with the invariant culture, and surrounding white
        /// space is allowed. Text that fits neither layout, including null, gives null.
        /// </summary>
        public static DateTime? ConvertToDateTime(string text)
        {
            foreach (string format in new []{ DateTimeFormat, DateTimeFormat2 })
            {
                DateTime result;
                if (DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
                    return result;
            }
            return null;
        }
        
        public static List<string> ReadAllLines(this Stream stream, Encoding encoding)
        {
            var lines = new List<string>();
            // The true argument lets a byte-order mark override the given encoding, and 128 is the
            // buffer size. The reader is never disposed, so the caller's stream stays open.
            var sr = new StreamReader(stream, encoding, true, 128);
            bool done = false;
            while (!done)
            {
                var line = sr.ReadLine();
                if (line == null)
                    done = true;
                else
                    lines.Add(line);
            }
            return lines;
        }
    }
}
