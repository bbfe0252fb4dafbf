/*
 * Status values for instrument feedback, numbered implicitly from zero in declaration order, so
 * inserting a member shifts every later value.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments {
  public enum FeedbackStatus {
    Starting,
    Information,
    Choice,
    Continue,
    Exception,
    Aborting,
    Finished,
    Aborted,
    // Used by the instrument managers (008, 010, 012).
    Busy, Prompt, Error, Failure, Warning, Waiting, Succeeded, Started, Reset, Question, Done, Canceled, Abort, Working, Failed, StartSession, EndSession
  }
}
