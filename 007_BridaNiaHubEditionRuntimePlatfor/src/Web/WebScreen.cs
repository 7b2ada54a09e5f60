/*
 * Declares what a screen exposes: a key, a secure flag, plus refresh, input validation and
 * permission checks, two of which take an HeContext.
 */
using BridaNia.HubEdition.RuntimePlatform.Db;

namespace BridaNia.HubEdition.RuntimePlatform.Web 
{
  public interface WebScreen
  {
    string Key { get; }
    bool isSecure { get; }
    void doRefreshScreen(HeContext heContext);
    void ValidateInputs(string parentEditRecord, bool validate);
    void CheckPermissions(HeContext heContext); 
  }
}//End BridaNia.HubEdition.RuntimePlatform.Web
