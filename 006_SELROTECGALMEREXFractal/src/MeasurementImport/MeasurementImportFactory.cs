/*
 * Maps each MeasurementImportType value to a newly constructed importer, so callers choose a file
 * format by enum value and then use the returned IMeasurementImport for its dialog filter and for
 * parsing streams.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
    public static class MeasurementImportFactory
    {
        /// <summary>
        /// Each call creates a fresh instance, so a property changed on one importer, such as a
        /// default instrument name, does not carry over to the next call.
        /// </summary>
        public static IMeasurementImport GetMeasurementImport(MeasurementImportType importMeasurementType)
        {
            switch (importMeasurementType)
            {
                case MeasurementImportType.ColorCare:
                    return new MeasurementImportColorCare();
                case MeasurementImportType.SmartChart:
                    return new MeasurementImportSmartChart();
                case MeasurementImportType.Qcal:
                    return new MeasurementImportQcal();
                case MeasurementImportType.AmPro:
                    return new MeasurementImportAmPro();
                case MeasurementImportType.Qcollect:
                    return new MeasurementImportQcollect();
                case MeasurementImportType.SelveRa:
                    return new MeasurementImportSelveRa();
                case MeasurementImportType.TeleFlash:
                    return new MeasurementImportTeleflash();
                case MeasurementImportType.SelveRaQtx:
                    return new MeasurementImportSelveraQtx();
                case MeasurementImportType.CsvExcel:
                    return new MeasurementImportCsvExcel();
                default:
                    // Any value without a case, including an integer cast to the enum, throws
                    // instead of returning null.
                    throw new NotSupportedException(string.Format("Import measurement type {0} not supported", importMeasurementType));
            }
        }
    }
}
