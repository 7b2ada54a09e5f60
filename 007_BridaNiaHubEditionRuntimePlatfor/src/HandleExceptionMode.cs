/*
 * Internal two-value enum: BreakOnAll or BreakOnUnhandled.
 */
namespace BridaNia.HubEdition.RuntimePlatform {
internal enum HandleExceptionMode { BreakOnAll, BreakOnUnhandled };
} // End namespace BridaNia.HubEdition.RuntimePlatform
