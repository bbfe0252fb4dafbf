namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
	/// <summary>
	/// Measurement import type.
	/// </summary>
	public enum MeasurementImportType
	{
		/// <summary>
		/// Source formats for measurement import.
		/// </summary>
		SmartChart,
		ColorCare,
		Qcal,
		AmPro,
		Qcollect,
		SelveRa,
		TeleFlash,
		SelveRaQtx,
		CsvExcel
	}
}
