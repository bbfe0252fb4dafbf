/*
 * Joins the Code of each barcode, in enumeration order, into one string with the given separator;
 * an empty sequence yields an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;


namespace SELROTEC.GALMEREX.Fractal.Data
{
    public static class BarcodeExtensionMethods
    {
        public static string Join(this IEnumerable<Barcode> barcodes, string separator)
        {
            var b = new List<string>();

            foreach (var barcode in barcodes)
                b.Add(barcode.Code);

            return string.Join(separator, b);
        }
    }
}
