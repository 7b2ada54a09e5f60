using BridaNia.HubEdition.RuntimePlatform;

namespace BridaNia.HubEdition {
	// ICompiler.cs
	// Description: The compiler service, reached over .NET Remoting (CompilerService.* settings);
	//		it is also the licence server
	public interface ICompiler {
		HEMessageArrayList DeployTenant(int tenantId, string userName);
		ICompilerIntOutput CreateTenant(string espaceName, string tenantName);
		HEMessageArrayList TenantInvalidateCache(int tenantId);
		ICompilerActivationResponse ActivationGetDevelopmentLimitation(string limitation);
		ICompilerActivationResponse ActivationGetRuntimeLimitation(string limitation);
	}
}
