/*
 * Declares a query test returning an int and four strings through out parameters.
 */
namespace BridaNia.HubEdition {

	public interface ICompilerTestQuery {
		int TestQuery(out string queryResult, out string testedSQL, out string advSQL, out string exception);
	}
}
