// Stand-in for the host's Utility library: the features' ids and the names of their data items and columns.
namespace Utility
{
	public interface IFeatures
	{
		string FeatureId { get; }
	}

	public static class FeatureSet
	{
		public static readonly Types.LptFeature Lpt = new Types.LptFeature();
	}
}

namespace Utility.Types
{
	public class LptFeature : IFeatures
	{
		public string FeatureId => "Lpt";

		public string ShortName => "LPT";

		public string Values => "Values";

		public string ExecutionState => "ExecutionState";

		public string TestId => "TestId";

		public string TestResult => "TestResult";
	}
}
