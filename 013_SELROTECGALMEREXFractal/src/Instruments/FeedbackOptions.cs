namespace SELROTEC.GALMEREX.Fractal.Instruments {
  public enum FeedbackOptions {
    OK,
    OKCancel,
    AbortRetryIgnore,
    YesNoCancel,
    YesNo,
    RetryCancel
  }
}
