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
				var dict = new Dictionary<byte, string>()
				{
					{ (byte) LptExecutionState.STOPPED, Strings.ExecutionStateLabelFirst},
					{ (byte) LptExecutionState.RUNNING, Strings.ExecutionStateLabelSecond},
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
					{ (byte) LptTestResult.UNEXECUTED, Strings.TestResultLabelFirst},
					{ (byte) LptTestResult.FAILED, Strings.TestResultLabelSecond},
					{ (byte) LptTestResult.PASSED, Strings.TestResultLabelThird},
					{ (byte) LptTestResult.RUNNING, Strings.TestResultLabelFourth},
				};
				return dict;
			}
		}
	}
}
