/*
 * Lists four breakpoint kinds, with None as the last value.
 */
namespace BridaNia.HubEdition.RuntimePlatform {
public enum BreakpointType
{
	Normal,
	AtFunctionReturn,
	BetweenAssignments,
	None
};
} // End namespace BridaNia.HubEdition.RuntimePlatform
