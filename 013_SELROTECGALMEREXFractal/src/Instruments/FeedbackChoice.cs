namespace SELROTEC.GALMEREX.Fractal.Instruments {
  public enum FeedbackChoice {
    None,
    OK,
    Cancel,
    Abort,
    Retry,
    Ignore,
    Yes,
    No,
    // The continue answer of FeedbackOptions.CancelContinue (008).
    Right
  }
}
