/*
 * Pairs a channel number with its network client and tracks in-use, closing and error flags plus a
 * counter.
 */
using Galaxy.Common.Network.Client;

namespace Galaxy.Viewer.Assets
{
	class AssetChannel
	{
		internal int ChannelNumber { get; private set; }

		internal INetworkClient Connection { get; private set; }

		internal bool InUse { get; set; }

		internal int StatsCount { get; set; }

		internal bool Closing { get; set; }

		internal bool HasError { get; set; }

		internal AssetChannel(int ChanNo, INetworkClient obConnection)
		{
			ChannelNumber = ChanNo;
			Connection = obConnection;
			// Closing and HasError keep their default false.
			InUse = false;
            StatsCount = 0;
		}
	}
}
