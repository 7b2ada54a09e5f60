using System;

namespace BridaNia.HubEdition.RuntimePlatform.Broadcasting
{
	/// <summary>
	/// SerializableAttribute is not inherited. Each derived message must carry it and hold only
	/// serializable fields.
	/// </summary>
	[Serializable()]
	public abstract class BroadcastMessage
	{
		/// <summary>
		/// Protected, so only derived message types can be created.
		/// </summary>
		protected BroadcastMessage()
		{
		}
	}

	[Serializable()]
	public class DeployEspaceMsg : BroadcastMessage
	{
		public string EspaceName;
		public string TestAreaName;
		public bool DebugMode;
		/// <summary>
		/// When set, Partial has no effect.
		/// </summary>
		public bool ForceRedeploy;
		public ApplicationServerKind ServerKind;
		/// <summary>
		/// If true and the deploy is not forced, only deploys missing resources
		/// </summary>
		public bool Partial;
	}

	[Serializable()]
	public class UndeployEspaceMsg : BroadcastMessage
	{
		public string EspaceName;
		public string TestAreaName;
		public bool DebugMode;
		/// <summary>
		/// When set, Partial has no effect.
		/// </summary>
		public bool ForceRedeploy;
		public ApplicationServerKind ServerKind;
		/// <summary>
		/// If true and the undeploy is not forced, removes only resources that are not used by other resources
		/// </summary>
		public bool Partial;
	}

    [Serializable()]
    public class RefreshEspaceZoneStatusMsg : BroadcastMessage
    {
        public string EspaceName;
    }

    [Serializable()]
	public class DeployTenantMsg : BroadcastMessage
	{
		public string EspaceName;
		public string TenantName;
		public string TestAreaName;
	}

    [Serializable()]
    public class TenantInvalidateCacheMsg : BroadcastMessage
    {
        public int TenantId;
    }

    [Serializable()]
    public class InvalidatePhysNbrCacheMsg : BroadcastMessage
    {
        public string PhysicalNbr;
    }

    /// <summary>
    /// Has no fields; receiving this type is the whole instruction.
    /// </summary>
    [Serializable()]
    public class InvalidateErrorCacheMsg : BroadcastMessage
    {
    }

    [Serializable()]
    public class EspaceInvalidateCacheMsg : BroadcastMessage {
        /// <summary>
        /// Field names form part of the serialized shape. Sender and receiver must agree on them.
        /// </summary>
        public int eSpaceId;
    }

    /// <summary>
    /// Used to broadcast a message to invalidate the Web.config and IIS state.
    /// </summary>
    [Serializable]
    public class TouchWebConfigMsg : BroadcastMessage {
        /// <summary>
        /// If this is set only for the specific eSpace, if left empty
        /// it will touch the eSpaces the server knows about.
        /// </summary>
        public string eSpace;
    }

}
