using System;
using System.Web;
using BridaNia.HubEdition.RuntimePlatform.Log;


namespace BridaNia.HubEdition.RuntimePlatform {

    /// <summary>
    /// Hooks every unhandled exception in the AppDomain that hosts the web application and writes
    /// it to the server log.
    /// </summary>
    public class UnhandledExceptionModule : IHttpModule {

        private static object _initLock = new object();
        private static bool _initialized = false;

        #region IHttpModule Members

        public void Init(HttpApplication app) {
            // Init runs once for each HttpApplication instance, and there can be many per
            // AppDomain. The static flag attaches the handler only once, so each error is logged
            // once.
            lock (_initLock) {
                if (!_initialized) {
                    AppDomain.CurrentDomain.UnhandledException +=
                        new UnhandledExceptionEventHandler(OnUnhandledException);

                    _initialized = true;
                }
            }
        }

        public void Dispose() {
        }

        #endregion

        /// <summary>
        /// This function is forced to be executed in the context of current APPLICATION SINCE THIS FUNCTION
        /// IS ADDED AS DELEGATE EVENT ONLY ON THE CURRENTDOMAIN OF EACH APPLICATION 
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            string message = string.Empty;
            try {
                if (e != null) {
                    Exception ex = e.ExceptionObject as Exception;
                    if (ex != null) {
                        // some exceptions (for example, ThreadAbortException) may be nested so
                        // make sure we get the "real" exception instead
                        if (ex.InnerException != null) {
                            // Only one level is unwrapped.
                            ex = ex.InnerException;
                        }

                        message += "type=[" + ex.GetType().FullName + "]" +
                            " message=[" + ex.Message + "]" +
                            " stack=[" + ex.StackTrace + "]";
                    } else {
                        message += e.ToString();
                    }
                }
            } catch {
                // do nothing. we don't want to leave this in an unstable state...
            }

            // This sits outside the try, so an entry is written even if building the message
            // failed. In that case the message is empty or partial.
            ServerLog.WriteError("An unhandled exception was thrown.\r\n" + message);
        }
    }
}
