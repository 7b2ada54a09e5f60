namespace BridaNia.HubEdition.RuntimePlatform
{
  /// <summary>
  /// WebBlocks and containers can implement this interface to negotiate TabIndexes
  /// between them. It is used by interface elements that need to know the real tabindex
  /// to use. The relevant example is buttons negotiating it with their containers.
  /// </summary>

  public interface INegotiateTabIndexes
  {
    /// <summary>
    /// Receives a tab index and returns the value the caller should use. The short type caps it at
    /// 32767.
    /// </summary>
    short NegotiateTabIndexes(short tabindex, bool dumpTabIndex);
  }
}//End BridaNia.HubEdition.RuntimePlatform
