using System;

namespace BridaNia.HubEdition.RuntimePlatform {
	// ISsTimer.cs
	// Description: Interface for services implement a timer

	public interface ISsTimer {
		string Schedule { get; set; }
		DateTime LastRun { get; }
		DateTime NextRun { get; }
		void Execute(HeContext heContext);
		/// <summary>
		/// Gives the next run time through an out parameter rather than a return value.
		/// </summary>
		void CalculateNextRun(out DateTime nextRun);
	} // End interface RuntimePlatform.ISsTimer
}
