/*
 * Contracts for a measuring instrument: ICanMeasure adds a named Measure call returning a result
 * of a covariant measurement type on top of calibration. Its settable Configuration hides the
 * read-only one from ICanCalibrate, adding measuring options and a Copy method.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal
{

	public interface ICanMeasureConfiguration : ICanCalibrateConfiguration
	{
		TimeSpan Interval { get; set; }
		bool RemoveOutliers { get; set; }
		int Average { get; set; }
		bool Originals { get; set; }
		bool ConfirmFinish { get; set; }
		string OriginalNaming { get; set; }
		bool TextureSupported { get; }
		bool Texture { get; set; }
		bool PicturesSupported { get; }
		bool Pictures { get; set; }
		int Attempts { get; set; }
		bool Rotation { get; set; }
		TimeSpan LiftTimeout { get; set; }
		string Sound { get; set; }
		void Beep(bool asynchronous);
		string Batch { get; set; }
		ICanMeasureConfiguration Copy();
	}

	public interface ICanMeasure<out T> : ICanCalibrate
	where T : IMeasurement
	{
		ICanMeasureConfiguration Configuration { get; set; }
		IMeasurementResult<T> Measure(string name);
	}
}
