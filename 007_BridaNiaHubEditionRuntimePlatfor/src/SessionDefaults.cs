using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace BridaNia.HubEdition.RuntimePlatform {
    /// <summary>
    /// Class to define default session values (that might be different from the standard default values).
    /// </summary>
    public class SessionDefaults {
        //
        // Hashtable used to store the <VarName,VarDefaultValue> tupple.
        //
        static Hashtable _varDefaults = new Hashtable();

        /// <summary>
        /// All handlers combined into one multicast delegate.
        /// </summary>
        static GetSessionDefaultDelegate _fn;

        /// <summary>
        /// Method to get the value of a session variable, using the legacy structures.
        /// </summary>
        /// <param name="varName">Name of the session variable.</param>
        /// <returns>The value of the session variable.</returns>
        private static object GetSessionDefaultLegacy(string varName) {
            return _varDefaults[varName];
        }

        [Obsolete("AddSessionDefault() kept for backwards compatibility ONLY.\nUse SessionDefaultFunctions delegate instead.",true)]
        public static void AddSessionDefault(string varName, object varValue){
            // Duplicates are ignored and the first value is kept, so Hashtable.Add never throws
            // here.
            if (!_varDefaults.Contains(varName)) {
                _varDefaults.Add(varName,varValue);
            }
        }

        /// <summary>
        /// Event called whenever a session variable is getting its default value.
        /// </summary>
        public static event GetSessionDefaultDelegate SessionDefaultFunctions
        {
            // Synchronized on a static accessor locks the type, so add and remove never
            // interleave.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _fn += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _fn -= value;
            }
        }

        /// <summary>
        /// Retrieves the value of a session variable.
        /// </summary>
        /// <param name="varName">Name of the session variable</param>
        /// <returns>Value of the session variable</returns>
        public static object GetSessionDefault(string varName) {
            object rv = null;

            // Delegates are immutable. Reading the field once keeps a concurrent remove from
            // nulling it between the check and the call.
            GetSessionDefaultDelegate fn = _fn;
            if (fn != null) {
                // Handlers are called one by one because invoking the multicast delegate directly
                // returns only the last result.
                Delegate[] delegates = fn.GetInvocationList();
                foreach (GetSessionDefaultDelegate getDefDelegate in delegates) {
                    rv = getDefDelegate(varName);
                    // The first non-null result wins, so subscription order sets priority. A
                    // handler returns null to defer.
                    if (rv != null) {
                        return rv;
                    }
                }
            }
            // Used only when no handler supplies a value. Gives null for an unknown name.
            return GetSessionDefaultLegacy(varName);
        }
    }
}
