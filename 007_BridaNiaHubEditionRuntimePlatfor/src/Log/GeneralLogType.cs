namespace BridaNia.HubEdition.RuntimePlatform.Log {
  // GeneralLog.cs
  // Description: Kinds of entries recorded in the general log

  public enum GeneralLogType {
    /// <summary>
    /// Implicit values 0 to 3. INFO is the default.
    /// </summary>
    INFO,
    ERROR,
    WARNING,
    USER
  }
}
