/*
 * Byte codes of the LPT record's execution state (0 stopped, 1 running) and test result (0 to 3).
 */
namespace FeatureLpt
{
	public enum LptExecutionState : byte
	{
		STOPPED,
		RUNNING,
	}

	public enum LptTestResult : byte
	{
		UNEXECUTED,
		FAILED,
		PASSED,
		RUNNING,
	}
}
