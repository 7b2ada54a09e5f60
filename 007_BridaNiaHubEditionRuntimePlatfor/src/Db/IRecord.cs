/*
 * Declares records that expose Duplicate, which returns another IRecord.
 */
namespace BridaNia.HubEdition.RuntimePlatform.Db {
  public interface IRecord {
    IRecord Duplicate();
  }
}
