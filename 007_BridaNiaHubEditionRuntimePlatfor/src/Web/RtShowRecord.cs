using BridaNia.HubEdition.RuntimePlatform.Db;

namespace BridaNia.HubEdition.RuntimePlatform.Web {
}//End BridaNia.HubEdition.RuntimePlatform.Web
