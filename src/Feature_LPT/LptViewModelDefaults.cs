/*
 * Maps the byte value of each LPT execution state and test result to its display string;
 * LptViewModelData takes its parameter ranges from these keys.
 */
using System.Collections.Generic;
using FeatureLpt;

namespace FeatureLpt
{
	public static class LptViewModelDefaults
	{
		public static Dictionary<byte, string> ExecutionStateDefaults
		{
			get
			{
				// A new dictionary is built on every get, so a caller's changes never reach other
				// callers.
				var dict = new Dictionary<byte, string>()
				{
					{ (byte) LptExecutionState.STOPPED, Strings.ExecutionState_STOPPED},
					{ (byte) LptExecutionState.RUNNING, Strings.ExecutionState_RUNNING},
				};
				return dict;
			}
		}

		public static Dictionary<byte, string> TestResultDefaults
		{
			get
			{
				var dict = new Dictionary<byte, string>()
				{
					{ (byte) LptTestResult.UNEXECUTED, Strings.TestResult_UNEXECUTED},
					{ (byte) LptTestResult.FAILED, Strings.TestResult_FAILED},
					{ (byte) LptTestResult.PASSED, Strings.TestResult_PASSED},
					{ (byte) LptTestResult.RUNNING, Strings.TestResult_RUNNING},
				};
				return dict;
			}
		}
	}
}
