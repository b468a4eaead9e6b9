namespace ylands {
  /// <summary>
  /// A length of time: Duration in real seconds or in game hours, as Unit says.
  /// </summary>
  public struct TimePeriod {
    public float Duration;
    public TimeUnit Unit;
  }
}
