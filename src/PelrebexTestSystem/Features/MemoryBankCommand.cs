/*
 * Reads and writes one memory bank of a network node for a test-script feature, with every bank
 * number, offset and size taken from BitmaskHelper.bp. A read hands the device's reply to
 * ProcessMessage, which copies chosen bytes into a new row of the feature's values table. A write
 * unlocks the bank, writes a buffer holding the execution state and test id, then locks the bank
 * again.
 */
using System.Collections.Generic;

using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using NetworkLayout;

using Utility;

internal class MemoryBankCommand : LptScriptBase
{
	public MemoryBankCommand(ICommunicationManager commManager) : base(commManager)
	{
	}

	public override List<ushort> UsedMemoryBanks()
	{
		return new List<ushort>() {(ushort) BitmaskHelper.bp(5)};
	}

	protected override void ReadFromDevice(NetworkNode node)
	{
		ReadMemoryBank((ushort) BitmaskHelper.bp(5), (byte) BitmaskHelper.bp(4), (byte) BitmaskHelper.bp(1), ProcessMessage, node);
	}
	
	protected override void WriteToDevice(byte executionState, byte testId, NetworkNode node)
	{
		// The write sits between the unlock and lock calls so that the bank is locked again once
		// the write is done.
		UnlockMemoryBank((ushort) BitmaskHelper.bp(5), node);
		var lastPatternTest = new byte[BitmaskHelper.bp(3)];
		lastPatternTest[BitmaskHelper.bp(0)] = executionState;
		lastPatternTest[BitmaskHelper.bp(2)] = testId;
		WriteMemoryBank((ushort) BitmaskHelper.bp(5), (byte) BitmaskHelper.bp(4), lastPatternTest, node);
		LockMemoryBank((ushort) BitmaskHelper.bp(5), node);
	}

	protected override void ProcessMessage(CommunicationMessage message)
	{
		// Each reply adds one row, so repeated reads add rows rather than replacing earlier ones.
		var table = FeatureData[Utility.FeatureSet.Lpt.Values].Rows;
		var row = new object[BitmaskHelper.bp(1)];
		row[BitmaskHelper.bp(0)] = message.Data[BitmaskHelper.bp(0)];
		row[BitmaskHelper.bp(2)] = message.Data[BitmaskHelper.bp(2)];
		row[BitmaskHelper.bp(3)] = message.Data[BitmaskHelper.bp(3)];
		table.Add(row);
	}
}
