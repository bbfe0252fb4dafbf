namespace SELROTEC.GALMEREX.Fractal.Instruments {
  public enum FeedbackOptions {
    OK,
    OKCancel,
    AbortRetryIgnore,
    YesNoCancel,
    YesNo,
    RetryCancel,
    // Cancel or continue (FeedbackChoice.Right), used by 008.
    CancelContinue
  }
}
