/*
 * Serializable types that travel to and from the compiler service. Most pair a value, such as
 * bytes, an integer, a timestamp or an answer string, with HEMessage data, and two are records of
 * a key, name, kind or version id.
 */
using System;

namespace BridaNia.HubEdition {

    [Serializable]
    public class ICompilerByteArrayOutput {
        public BridaNia.HubEdition.RuntimePlatform.HEMessageArrayList HEMessage;
        public Byte[] ByteArrayValue;
    }

    /// <summary>
    /// CreateTenant first checks HEMessage for errors and then reads IntValue as the new tenant id.
    /// </summary>
    [Serializable]
    public class ICompilerIntOutput {
        public BridaNia.HubEdition.RuntimePlatform.HEMessageArrayList HEMessage;
        public Int32 IntValue;
    }

    [Serializable]
    public class ICompilerByteArrayDateTimeOutput {
        public Byte[] ByteArrayValue;
        public DateTime DateTimeValue;
    }

    [Serializable]
    public class ICompilerActivationResponse {
        public String Answer;
        public BridaNia.HubEdition.RuntimePlatform.HEMessage Message;
    }

    [Serializable]
    public class ICompilerReference {
        public String Name;
        public String Key;
        public String Kind;
        public Int32 VersionId;
    }

    [Serializable]
    public class ICompilerResult {
        public String Key;
        public String Name;
        public Int32 VersionId;
        public String HubServerVersion;
        public String LastUpgradeVersion;
    }
}
