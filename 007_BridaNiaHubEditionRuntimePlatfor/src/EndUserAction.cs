/*
 * Lists six actions, from Create through Delete, including CreateOrUpdate.
 */
namespace BridaNia.HubEdition.RuntimePlatform {

	public enum EndUserAction {
		Create,
		Update,
		CreateOrUpdate,
		Get,
		GetForUpdate,
		Delete
	}
} // End namespace BridaNia.HubEdition.RuntimePlatform
