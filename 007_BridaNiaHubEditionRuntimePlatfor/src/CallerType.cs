/*
 * Internal enum of three caller kinds, with Unknown as the last value.
 */
namespace BridaNia.HubEdition.RuntimePlatform {
internal enum CallerType { ServiceStudio, Debugger, Unknown };
}
