// Stand-in for the host's CommLayer library and the devices on its network: each node's memory banks held
// in memory, 256 bytes each, locked until unlocked; a write into a locked bank is refused.
using System;
using System.Collections.Generic;
using CommLayerInterface;
using NetworkLayout;

namespace CommLayer
{
	public interface ICommunicationManager
	{
		CommunicationMessage ReadMemoryBank(NetworkNode node, ushort bank, byte offset, byte length);

		void WriteMemoryBank(NetworkNode node, ushort bank, byte offset, byte[] data);

		void UnlockMemoryBank(NetworkNode node, ushort bank);

		void LockMemoryBank(NetworkNode node, ushort bank);
	}

	public class CommunicationManager : ICommunicationManager
	{
		private readonly Dictionary<(NetworkNode, ushort), byte[]> banks = new Dictionary<(NetworkNode, ushort), byte[]>();
		private readonly HashSet<(NetworkNode, ushort)> unlocked = new HashSet<(NetworkNode, ushort)>();

		public CommunicationMessage ReadMemoryBank(NetworkNode node, ushort bank, byte offset, byte length)
		{
			var data = new byte[length];
			Array.Copy(Bank(node, bank), offset, data, 0, length);
			return new CommunicationMessage(data);
		}

		public void WriteMemoryBank(NetworkNode node, ushort bank, byte offset, byte[] data)
		{
			if (!unlocked.Contains((node, bank)))
				throw new InvalidOperationException($"Memory bank {bank} is locked.");
			data.CopyTo(Bank(node, bank), offset);
		}

		public void UnlockMemoryBank(NetworkNode node, ushort bank)
		{
			unlocked.Add((node, bank));
		}

		public void LockMemoryBank(NetworkNode node, ushort bank)
		{
			unlocked.Remove((node, bank));
		}

		private byte[] Bank(NetworkNode node, ushort bank)
		{
			if (!banks.TryGetValue((node, bank), out var data))
				banks[(node, bank)] = data = new byte[256];
			return data;
		}
	}
}
