using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments {
  /// <summary>
  /// Stages of feedback during an instrument operation.
  /// </summary>
  public enum FeedbackStatus {
    Starting,
    Information,
    Choice,
    Continue,
    Exception,
    Aborting,
    Finished,
    Aborted
  }
}
