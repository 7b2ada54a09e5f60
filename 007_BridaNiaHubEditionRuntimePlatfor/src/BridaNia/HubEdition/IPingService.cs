/*
 * Declares a service whose single parameterless method returns an IPingServiceOutput.
 */
namespace BridaNia.HubEdition {
	public interface IPingService {
		IPingServiceOutput PingService();
	}
}
