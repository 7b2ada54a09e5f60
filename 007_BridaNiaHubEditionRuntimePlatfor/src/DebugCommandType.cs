/*
 * Lists seven debug commands, from None through stepping, Stop and Suspend.
 */
namespace BridaNia.HubEdition.RuntimePlatform
{
	public enum DebugCommandType
	{
		None,
		ContinueThread,
		StepInto,
		StepOver,
		StepOut,
		Stop,
		Suspend
	}
}
