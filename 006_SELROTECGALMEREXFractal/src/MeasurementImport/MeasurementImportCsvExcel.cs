/*
 * Reads a delimited text export with a header row that starts with "Name" and one data row per
 * geometry. The delimiter is the character right after "Name" in that header. Adjacent rows that
 * share column 0 (name) and column 2 (instrument type) are grouped. GetMeasurement turns each
 * group into one measurement, through the registered instrument type whose display text equals the
 * instrument column. Each row must have 35 cells: four leading cells followed by the reflection
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Globalization;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    public class MeasurementImportCsvExcel : IMeasurementImport
    {
        /// <summary>
        /// Parses "0,125" as 0.125 and treats '.' as a group separator.
        /// </summary>
        private static readonly NumberFormatInfo DecimalComma = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };

        public string DialogFilter
        {
            get { return "Csv (*.csv)| *.csv"; }
        }
        
        public List<Measurement> CreateMeasurement(Stream stream)
        {
            return CreateMeasurement(stream, false);        
        }

        public List<Measurement> CreateMeasurement(Stream stream, bool ignoreErrors)
        {
            // Encoding.Default is used unless a byte-order mark names another encoding.
            var lineList = ImportHelper.ReadAllLines(stream, Encoding.Default);

            if (lineList == null || lineList.Count == 0)
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new ArgumentException("Provided file is empty!");
            }

            if (!lineList[0].StartsWith("Name"))
            {
                if (ignoreErrors)
                    return new List<Measurement>();
                throw new ArgumentException("Provided file is not a correct csv file, first line should start with Name!");
            }

            // For example, a header of "Name;Id;Instrument" gives ';'.
            var delimiter = Convert.ToChar(lineList[0].Substring(4, 1));

            // A header with no data rows gives an empty list, whatever ignoreErrors says.
            if (lineList.Count <= 1) return new List<Measurement>();

            var lines = new List<string>();

            // The first data row seeds the current group key. If that row has fewer than three
            // cells, the whole file gives no measurements.
            var liness = lineList[1].Split(delimiter);

            if (liness.Length <= 2)
                return new List<Measurement>();

            var measurements = new List<Measurement>();
            var name = liness[0];
            var instrumentType = liness[2];
            

            // The loop starts at row 1, so the seeding row joins the group through the
            // matching-key branch.
            for (var x = 1; x <= lineList.Count - 1; x++)
            {
                liness = lineList[x].Split(delimiter);

                // A row with fewer than three cells is skipped.
                if (liness.Length <= 2)
                    continue;

                var nameCheck = liness[0];
                var instrumentTypeCheck = liness[2];
                

                if (name == nameCheck && instrumentType == instrumentTypeCheck)
                {
                    lines.Add(lineList[x]);
                    name = nameCheck;
                    instrumentType = instrumentTypeCheck;
                    continue;
                }

                else
                {
                    // The key has changed, so the finished group is built and a new group starts
                    // with this row. Rows that share a key but are not adjacent become separate
                    // measurements.
                    var curMeasurement = GetMeasurement(lines, delimiter);

                    if (curMeasurement != null)
                        measurements.Add(curMeasurement);

                    lines = new List<string> {lineList[x]};
                    name = liness[0];
                    instrumentType = liness[2];
                }
            }

            // The last group is never followed by a key change, so it is built here.
            if (lines.Count > 0)
            {
                var curMeasurement = GetMeasurement(lines, delimiter);

                if (curMeasurement != null)
                    measurements.Add(curMeasurement);
            }

            return measurements;
        }

        /// <summary>
        /// A group is rejected whole (null) if any of its rows has other than 35 cells. The name
        /// and instrument type are overwritten on every row, so the last row decides them. If the
        /// last row's type is not recognised, null is returned even when earlier rows matched.
        /// </summary>
        private static Measurement GetMeasurement(IList<string> lines, char delimiter)
        {
            string name = "";
            SpectrophotometerType instrumentType = null;
            var geometries = new Geometries<R>();

            foreach (var line in lines)
            {
                var cells = line.Split(delimiter);
                // 35 cells means 4 leading cells followed by 31 reflection values.
                if (cells.Length != 35)
                    return null;
                name = cells[0];
                if (name.Length > 31)
                    name = name.Substring(0, 31);

                var instrumentTypeName = cells[2];
                if (instrumentTypeName.Length > 31)
                    instrumentTypeName = instrumentTypeName.Substring(0, 31);
                var geometryName = cells[3];
                if (geometryName.Length > 31)
                    geometryName = geometryName.Substring(0, 31);


                // The instrument column is cut to 31 characters, then trimmed, and compared with
                // each registered instrument type's ToString. A row whose type is not found adds
                // no geometry.
                instrumentType = Streamable.RegisterAllInstruments().FirstOrDefault(j => j.ToString() == instrumentTypeName.Trim());
                if (instrumentType != null)
                {
                    // The geometry name is compared untrimmed with the ToString of each of the
                    // instrument type's geometries.
                    Geometry geometry = instrumentType.Keys.FirstOrDefault(g => g.ToString() == geometryName);
                    var reflections = new double[cells.Length-4];

                    for (int i = 0; i < cells.Length - 4; i++)
                    {
                        // Files separated by semicolons carry a decimal comma, read the same on every
                        // machine; any other delimiter uses the invariant culture.
                        if (delimiter == Convert.ToChar(";"))

                            reflections[i] = Convert.ToDouble(cells[i + 4], DecimalComma);

                        else
                            reflections[i] = Convert.ToDouble(cells[i + 4], CultureInfo.InvariantCulture);
                    }

                    // The 31 values are paired with the instrument type's own range, not with
                    // wavelengths read from the file.
                    geometries.Add(geometry, new R(R.DefaultGlossCorrection, instrumentType.GetRange(), reflections));                    
                }
            }

            if (instrumentType == null)
                return null;

            // The group is built by the instrument type itself, using the last row's name and
            // "Unknown" as the second argument.
            return instrumentType.CreateMeasurement(name, "Unknown", true, geometries, null, null);
        }
    }
}
