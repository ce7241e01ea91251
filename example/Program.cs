// The host's part, in short: creates the FeatureLpt plug-in and runs each of its jobs on one device node
// of the stand-in communication layer in stubs/.
using System;
using System.Collections.Generic;
using System.Linq;
using CommLayer;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureLpt;
using NetworkLayout;

internal static class Program
{
	// The LPT record as README.md describes it, and the script id that the host passes.
	private const ushort LptBank = 3;
	private const byte LptOffset = 16;
	private const string ScriptId = "LptMemoryBankScript";

	private static void Main()
	{
		var plugin = new FeatureLpt.FeatureLpt();
		var comm = new CommunicationManager();
		var node = new NetworkNode();
		// The device's last run: stopped after test id 4, which passed.
		comm.UnlockMemoryBank(node, LptBank);
		comm.WriteMemoryBank(node, LptBank, LptOffset, new byte[] { (byte)LptExecutionState.STOPPED, 4, (byte)LptTestResult.PASSED });
		comm.LockMemoryBank(node, LptBank);
		// The device does not offer test ids 0 and 2.
		var properties = new DeviceProperties { LptTestIdMask = new List<byte> { 0b0000_0101 } };

		var model = (LptViewModelData)plugin.GetViewModel(1);
		plugin.InitializeViewModel(properties, model);
		Console.WriteLine($"Available test ids: {string.Join(", ", model.AvailableTestId)}; chosen: {model.TestId.Value}");

		var handler = plugin.GetDataHandler(model);
		handler.Script = plugin.GetScript(ScriptId, comm);
		handler.ReadNode = node;
		handler.WriteNode = node;
		handler.ErrorMessage += (message, details) => Console.WriteLine($"Error notice: {message}");

		handler.ReadConfiguration();
		var device = (LptViewModelData)handler.TempModel;
		Print("Read from the device", device);

		// Copying the device's values first makes the test results equal on both sides. The write
		// leaves the device's test result byte as it was, so the comparison below can hold.
		model.Copy(device);
		model.ExecutionState.Value = (byte)LptExecutionState.RUNNING;
		// The last of 1, 3, 4, 5 and 6: test id 6.
		model.TestId.Value = model.AvailableTestId.Last();
		handler.WriteConfiguration();
		handler.ReadConfiguration();
		// device is the same TempModel, refilled by this read: running, test id 6, test result
		// still passed.
		Print("Read after writing", device);
		Console.WriteLine($"Device equals model: {model.EqualsViewModelFromDevice(device, false, true)}");

		var fileHandler = (IFileDataHandler)handler;
		Print("Saved and loaded", (LptViewModelData)fileHandler.SetFeatureData(fileHandler.GetFeatureData(true), true, true));

		model.TestId.Value = 2;
		Console.WriteLine($"Test id 2: {model.TestId.Status}, \"{model.TestId.StatusMessage}\"; saving it:");
		// Test id 2 is marked broken, so the model is invalid: GetFeatureData raises an error
		// notice and saves no items.
		Console.WriteLine($"Saved items: {fileHandler.GetFeatureData(true).ItemData.Count}");
	}

	private static void Print(string title, LptViewModelData model)
	{
		Console.WriteLine($"{title}: execution state {LptViewModelDefaults.ExecutionStateDefaults[model.ExecutionState.Value]}, test id {model.TestId.Value}, test result {LptViewModelDefaults.TestResultDefaults[model.TestResult.Value]}");
	}
}
