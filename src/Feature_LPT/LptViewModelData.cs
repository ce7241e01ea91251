/*
 * Holds an LPT feature's three byte parameters (execution state, test id, test result) in the base
 * Parameters dictionary, read through typed properties that cast the stored entry. The public
 * constructor builds that dictionary, then sets each range and starting value from the tables in
 * LptViewModelDefaults. Clone and Copy take state from another LptViewModelData instead, and
 * AvailableTestId is assigned by reference, so copies share one list.
 */
using System;
using System.Collections.Generic;
using FeatureGenerics.ViewModel;
using FeatureGenerics.Validator.ViewModelValidator;
using System.Linq;

namespace FeatureLpt
{
	public class LptViewModelData : FeatureViewModel
	{
		/// <summary>
		/// Keys come from nameof, so each key equals the name of the property that reads it, for
		/// example "TestId".
		/// </summary>
		private static class ParameterKeys
		{
			public static string ExecutionStateKey => nameof(ExecutionState);
			public static string TestIdKey => nameof(TestId);
			public static string TestResultKey => nameof(TestResult);
		}

		public List<byte> AvailableTestId { get; set; } = new List<byte>();

		/// <summary>
		/// The dictionary must exist before InitialiseParameterValues runs, because that method
		/// indexes it by key.
		/// </summary>
		public LptViewModelData(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null) : base(featureId, readableName, featureVersion, featureIdExtension)
		{
			InitializeParameterDictionary();
			ValidateModelDelegate = ViewModelChecker.CheckViewModelType;
			CorrectModelDelegate = ViewModelChecker.CheckViewModelTypeStrict;
			InitialiseParameterValues();
		}

		/// <summary>
		/// Skips InitialiseParameterValues; ranges and values come from the source model through
		/// base.Copy.
		/// </summary>
		private LptViewModelData(LptViewModelData model) : base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
		{
			InitializeParameterDictionary();
			ValidateModelDelegate = ViewModelChecker.CheckViewModelType;
			CorrectModelDelegate = ViewModelChecker.CheckViewModelTypeStrict;

			AvailableTestId = model.AvailableTestId;
			base.Copy(model);
		}

		public Parameter<byte> ExecutionState
		{
			get
			{
				return (Parameter<byte>)Parameters[ParameterKeys.ExecutionStateKey];
			}
		}
		public Parameter<byte> TestId
		{
			get
			{
				return (Parameter<byte>)Parameters[ParameterKeys.TestIdKey];
			}
		}
		public Parameter<byte> TestResult
		{
			get
			{
				return (Parameter<byte>)Parameters[ParameterKeys.TestResultKey];
			}
		}

		// Clone must be implemented for each instance of ViewModelData to be sure an instance of ViewModelData is created
		public override object Clone()
		{
			return new LptViewModelData(this);
		}

		public override void Copy(FeatureViewModel model)
		{
			// as gives null both for a null argument and for another FeatureViewModel type, so
			// either case throws.
			LptViewModelData castedModel = model as LptViewModelData;

			if (castedModel == null)
				throw new ArgumentException(Strings.Copy_Argument_Exception);

			AvailableTestId = castedModel.AvailableTestId;

			base.Copy(model);
			// Raised only after both the list and the base state have been copied.
			base.InvokeViewModelChanged(false);
		}

		public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
		{
			// Null or another view model type compares as unequal without reaching the base
			// comparison.
			if ((other as LptViewModelData) == null)
				return false;

			return base.EqualsWithParams(other, compareEnable, compareConfiguration);
		}

		public sealed override void InitializeParameterDictionary()
		{
			Parameters = new Dictionary<string, FeatureGenerics.ViewModel.Parameter>
			{
				{ ParameterKeys.ExecutionStateKey, new Parameter<byte>(ParameterKeys.ExecutionStateKey, "") },
				{ ParameterKeys.TestIdKey, new Parameter<byte>(ParameterKeys.TestIdKey, "") },
				{ ParameterKeys.TestResultKey, new Parameter<byte>(ParameterKeys.TestResultKey, "") },
			};
		}

		// Method which sets known min and max values
		private void InitialiseParameterValues()
		{
			// Each Defaults property builds a fresh dictionary, so these four reads create four;
			// each range spans the smallest to the largest key.
			var executionStatMin = LptViewModelDefaults.ExecutionStateDefaults.Keys.Min();
			var executionStatMax = LptViewModelDefaults.ExecutionStateDefaults.Keys.Max();
			var testResultMin = LptViewModelDefaults.TestResultDefaults.Keys.Min();
			var testResultMax = LptViewModelDefaults.TestResultDefaults.Keys.Max();

			((Parameter<byte>)Parameters[ParameterKeys.ExecutionStateKey]).Min = executionStatMin;
			((Parameter<byte>)Parameters[ParameterKeys.ExecutionStateKey]).Max = executionStatMax;
			((Parameter<byte>)Parameters[ParameterKeys.TestIdKey]).Min = 0;
			((Parameter<byte>)Parameters[ParameterKeys.TestIdKey]).Max = 6;
			((Parameter<byte>)Parameters[ParameterKeys.TestResultKey]).Min = testResultMin;
			((Parameter<byte>)Parameters[ParameterKeys.TestResultKey]).Max = testResultMax;

			((Parameter<byte>)Parameters[ParameterKeys.ExecutionStateKey]).Value = executionStatMin;
			((Parameter<byte>)Parameters[ParameterKeys.TestIdKey]).Value = 0;
			((Parameter<byte>)Parameters[ParameterKeys.TestResultKey]).Value = testResultMin;
		}
	}
}
