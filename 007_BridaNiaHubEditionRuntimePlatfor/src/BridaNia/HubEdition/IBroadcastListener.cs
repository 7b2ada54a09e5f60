/*
 * Declares a listener that receives a BroadcastMessage and returns an HEMessageArrayList.
 */
using BridaNia.HubEdition.RuntimePlatform;
using BridaNia.HubEdition.RuntimePlatform.Broadcasting;

namespace BridaNia.HubEdition {
	public interface IBroadcastListener {
    
		HEMessageArrayList MessageTransmission(BroadcastMessage msg);
	}
}
