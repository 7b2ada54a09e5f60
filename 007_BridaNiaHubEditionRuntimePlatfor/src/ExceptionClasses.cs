using System;
using System.Runtime.Serialization;
using System.Security;

namespace BridaNia.HubEdition.RuntimePlatform {

    /* Exception thrown when the code detects incorrect usage of Roles by the application designer */
    [Serializable]
    public class NotAnonymousException : SecurityException {
        /// <summary>
        /// A [Serializable] exception needs this constructor so it can be rebuilt when it crosses
        /// an app-domain or remoting boundary.
        /// </summary>
        protected NotAnonymousException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public NotAnonymousException(string message) : base(message) { }
        public NotAnonymousException(string message, Exception innerEx) : base(message, innerEx) { }
    }

    /* Exception thrown when no WAP history can be retrieved and wap-based redirects are attempted */
    [Serializable]
    public class NoWAPHistoryException : Exception {
        /// <summary>
        /// This is the deserialization constructor required by [Serializable].
        /// </summary>
        protected NoWAPHistoryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public NoWAPHistoryException(string message) : base(message) { }
        public NoWAPHistoryException(string message, Exception innerEx) : base(message, innerEx) { }
    }

    /* Exception thrown when a thread does a forever recursive loop. */
    [Serializable]
    public class RecursiveIterationException : Exception {
        /// <summary>
        /// This is the deserialization constructor, so the exception can be passed between app
        /// domains.
        /// </summary>
        protected RecursiveIterationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public RecursiveIterationException(string message) : base(message) { }
        public RecursiveIterationException(string message, Exception innerEx) : base(message, innerEx) { }
    }

    /* Exception thrown when a row the platform needs is not in the database. */
    [Serializable]
    public class DataBaseException : Exception {
        protected DataBaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public DataBaseException(string message) : base(message) { }
    }

    /* Exception thrown when a licence limit denies an action; the message is the denial text. */
    [Serializable]
    public class LicensingException : Exception {
        protected LicensingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public LicensingException(string message) : base(message) { }
    }

    /* Exception carrying a platform message; its Message is the message's text. */
    [Serializable]
    public class HEMessageException : Exception {
        public HEMessage HEMessage;

        protected HEMessageException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public HEMessageException(HEMessage message) : base(message.Message) {
            this.HEMessage = message;
        }
    }
}
