// Stand-in for the host's CommLayerInterface library: what a memory-bank access answers and which way it goes.
namespace CommLayerInterface
{
	public enum ReadWriteStatus
	{
		Read,
		Write,
	}

	public class CommunicationMessage
	{
		public CommunicationMessage(byte[] data)
		{
			Data = data;
		}

		public byte[] Data { get; }
	}
}
