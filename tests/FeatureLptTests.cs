// Each job of the plug-in as the host joins it: FeatureLpt.FeatureLpt, its data handler, the script from
// GetScript and the stand-in communication layer of stubs/.
using System;
using System.Collections.Generic;
using System.Linq;
using CommLayer;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using FeatureLpt;
using NetworkLayout;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so every test starts with its own empty memory banks,
/// node and error list.
/// </summary>
public class FeatureLptTests
{
	// The LPT record as README.md describes it, and the script id that the host passes.
	private const ushort Bank = 3;
	private const byte Offset = 16;
	private const string ScriptId = "LptMemoryBankScript";

	private readonly FeatureLpt.FeatureLpt plugin = new FeatureLpt.FeatureLpt();
	private readonly CommunicationManager comm = new CommunicationManager();
	private readonly NetworkNode node = new NetworkNode();
	/// <summary>
	/// Collects only the message part of each error notice from handlers built by Handler; the
	/// details are dropped.
	/// </summary>
	private readonly List<string> errors = new List<string>();

	[Fact]
	public void NewViewModelHasDefaultsLimitsAndLabels()
	{
		var model = (LptViewModelData)plugin.GetViewModel(2);

		Assert.Equal(("Lpt", "LPT", 2), (model.FeatureId, model.ReadableName, model.FeatureVersion));
		// Limits lists value, min, max, so the execution state starts at 0 within 0..1.
		Assert.Equal(new byte[] { 0, 0, 1 }, Limits(model.ExecutionState));
		Assert.Equal(new byte[] { 0, 0, 6 }, Limits(model.TestId));
		Assert.Equal(new byte[] { 0, 0, 3 }, Limits(model.TestResult));
		Assert.Equal(new[] { "Stopped", "Running" }, LptViewModelDefaults.ExecutionStateDefaults.Values);
		Assert.Equal(new[] { "Not executed", "Failed", "Passed", "Running" }, LptViewModelDefaults.TestResultDefaults.Values);
	}

	[Fact]
	public void FittingToDeviceOffersUnmaskedTestIdsAndCorrectsOthers()
	{
		// Bits 0 and 2 are set, so ids 0 and 2 are withheld from 0..6, leaving 1, 3, 4, 5, 6; the
		// default id 0 is expected to move to 1, the first offered id.
		var model = FittedModel(0b0000_0101);

		Assert.Equal(new byte[] { 1, 3, 4, 5, 6 }, model.AvailableTestId);
		Assert.Equal(1, model.TestId.Value);
		Assert.True(model.IsValid);

		// Id 2 lies within 0..6 but is masked, so the test expects the mask check to break the
		// parameter, not the range check.
		model.TestId.Value = 2;
		Assert.Equal((ParameterStatus.Broken, "The device does not offer this test id."), (model.TestId.Status, model.TestId.StatusMessage));
		Assert.False(model.IsValid);

		// Correcting is expected to move the masked id 2 back to 1, the first offered id.
		model.CorrectModel();
		Assert.Equal(1, model.TestId.Value);
		Assert.True(model.IsValid);

		// OtherModel is not an LPT model, so the cast inside InitializeViewModel is expected to
		// fail before the empty mask matters.
		Assert.Throws<InvalidCastException>(() => plugin.InitializeViewModel(new DeviceProperties(), new OtherModel()));
	}

	[Fact]
	public void ReadConfigurationFillsTempModelFromDeviceRecord()
	{
		// State 1, test id 4, result 2 at offset 16 of bank 3; mask 0 offers every id, so 4 is
		// valid.
		SetRecord(1, 4, 2);
		var handler = Handler(FittedModel(0));

		handler.ReadConfiguration();

		// The read lands in TempModel, not in the model that the handler was built with.
		Assert.Equal(new byte[] { 1, 4, 2 }, Values(handler.TempModel));
		Assert.Empty(errors);
	}

	[Fact]
	public void WriteConfigurationStoresStateAndTestIdAndLocksBankAgain()
	{
		SetRecord(0, 0, 2);
		var model = FittedModel(0);
		model.ExecutionState.Value = (byte)LptExecutionState.RUNNING;
		model.TestId.Value = 5;

		Handler(model).WriteConfiguration();

		// The model's result is still 0, yet byte 2 keeps the 2 set beforehand, so the write is
		// expected to cover only the state and test id bytes.
		Assert.Equal(new byte[] { 1, 5, 2 }, comm.ReadMemoryBank(node, Bank, Offset, 3).Data);
		Assert.Empty(errors);
		// The stub refuses writes to a locked bank, so this throw shows that the handler locked
		// bank 3 again after writing.
		Assert.Throws<InvalidOperationException>(() => comm.WriteMemoryBank(node, Bank, Offset, new byte[1]));
	}

	[Fact]
	public void FeatureDataRoundTripsAndReportsItsErrors()
	{
		// Only id 2 is withheld here, so test id 3 stays valid through the round trip.
		var model = FittedModel(0b0000_0100);
		model.ExecutionState.Value = 1;
		model.TestId.Value = 3;
		model.TestResult.Value = 2;
		var handler = (IFileDataHandler)Handler(model);

		var data = handler.GetFeatureData(true);
		var loaded = handler.SetFeatureData(data, true, true);
		Assert.Equal(new byte[] { 1, 3, 2 }, Values(loaded));
		Assert.True(loaded.IsValid);
		Assert.Empty(handler.GetFeatureData(false).ItemData);

		// Feature data with no items is expected to give null and the first error notice.
		Assert.Null(handler.SetFeatureData(new FeatureData("Lpt", null, 1), true, true));
		model.TestId.Value = 2;
		Assert.False(handler.IsDataValidForSaving());
		// Id 2 is now masked, so saving is expected to yield no items and the second notice, after
		// the one from the empty load.
		Assert.Empty(handler.GetFeatureData(true).ItemData);
		Assert.Equal(new[] { "The values of feature Lpt could not be loaded.", "The data of feature Lpt is invalid and is not saved." }, errors);
	}

	[Fact]
	public void ComparesWithDeviceModelAndCopiesOnlyLptModels()
	{
		var model = FittedModel(0);
		var device = (LptViewModelData)model.Clone();
		Assert.True(model.EqualsViewModelFromDevice(device, false, true));

		// A result of 3 against the clone's 0 makes the configuration comparison differ until Copy
		// brings it over.
		device.TestResult.Value = 3;
		Assert.False(model.EqualsViewModelFromDevice(device, false, true));
		model.Copy(device);
		Assert.True(model.EqualsViewModelFromDevice(device, false, true));

		Assert.False(model.EqualsViewModelFromDevice(new OtherModel(), false, true));
		var error = Assert.Throws<ArgumentException>(() => model.Copy(new OtherModel()));
		Assert.Equal("Only an LPT view model can be copied into an LPT view model.", error.Message);
	}

	[Fact]
	public void GetScriptGivesTheMemoryBankScriptForItsIdOnly()
	{
		// The memory-bank script is expected to report bank 3 as its only bank; any other id gives
		// null.
		Assert.Equal(new ushort[] { Bank }, plugin.GetScript(ScriptId, comm).UsedMemoryBanks());
		Assert.Null(plugin.GetScript("Other", comm));
	}

	private LptViewModelData FittedModel(byte mask)
	{
		var model = (LptViewModelData)plugin.GetViewModel(1);
		// One mask byte covers test ids 0 to 7, bit n standing for id n.
		plugin.InitializeViewModel(new DeviceProperties { LptTestIdMask = new List<byte> { mask } }, model);
		return model;
	}

	private FeatureDataHandlerBase Handler(FeatureViewModel model)
	{
		// The Script setter subscribes the handler to the script's DataReceived, and reads and
		// writes both go to the test's single node.
		var handler = plugin.GetDataHandler(model);
		handler.Script = plugin.GetScript(ScriptId, comm);
		handler.ReadNode = node;
		handler.WriteNode = node;
		handler.ErrorMessage += (message, details) => errors.Add(message);
		return handler;
	}

	private void SetRecord(params byte[] record)
	{
		// Unlocking first is needed because the stub refuses writes to a locked bank; locking
		// again leaves the bank as a handler would find it.
		comm.UnlockMemoryBank(node, Bank);
		comm.WriteMemoryBank(node, Bank, Offset, record);
		comm.LockMemoryBank(node, Bank);
	}

	private static byte[] Limits(Parameter<byte> parameter)
	{
		return new[] { parameter.Value, parameter.Min, parameter.Max };
	}

	private static byte[] Values(FeatureViewModel model)
	{
		var lpt = (LptViewModelData)model;
		return new[] { lpt.ExecutionState.Value, lpt.TestId.Value, lpt.TestResult.Value };
	}

	/// <summary>
	/// A model with no parameters that never equals another and clones to itself, used to test the
	/// type checks.
	/// </summary>
	private class OtherModel : FeatureViewModel
	{
		public OtherModel() : base("Other", "Other", 1, null)
		{
		}

		public override void InitializeParameterDictionary()
		{
		}

		public override object Clone()
		{
			return this;
		}

		public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
		{
			return false;
		}
	}
}
