// Stand-in for the host's NetworkLayout library: a node of the device network, known by its reference.
namespace NetworkLayout
{
	public class NetworkNode
	{
	}
}
