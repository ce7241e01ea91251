// Stand-in for the host's DeviceLayerInterface library: a device's properties as the host hands them to a plug-in.
using System.Collections.Generic;
using DeviceLayerInterface.FeatureProperties;

namespace DeviceLayerInterface
{
	public interface IDeviceProperties
	{
	}

	public class DeviceProperties : IPropertiesLpt
	{
		public List<byte> LptTestIdMask { get; set; }
	}
}

namespace DeviceLayerInterface.FeatureProperties
{
	// LptTestIdMask: bit n (bit n % 8 of byte n / 8) set marks test id n as one that the device does not offer.
	public interface IPropertiesLpt : IDeviceProperties
	{
		List<byte> LptTestIdMask { get; }
	}
}
