/*
 * Groups repeated readings as an average, the original measurements and their per-reading
 * pictures; UpdateAverage and the outlier methods take a measuring configuration, and
 * ClearOriginals drops the originals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace SELROTEC.GALMEREX.Fractal {
  [ SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly") ]
  public interface IMeasurementResult<out T>: IDisposable where T: IMeasurement {
    T Average { get; }

    T[] Originals { get; }

    Dictionary<string, Bitmap>[] Pictures { get; }

    void UpdateAverage(string name, ICanMeasureConfiguration config);

    int FindLargestOutlier(ICanMeasureConfiguration config);

    List<int> FindOutliers(ICanMeasureConfiguration config);

    void TagOutliers(ICanMeasureConfiguration config);

    void ClearOriginals();
  }
}
