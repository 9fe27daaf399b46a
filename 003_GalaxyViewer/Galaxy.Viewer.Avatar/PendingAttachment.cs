/*
 * Groups an attachment request packet with its model asset.
 */
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Assets;

namespace Galaxy.Viewer.Avatar
{
	class PendingAttachment
	{
		internal Net_AttachmentData					AttachmentRequest;
		internal Asset_Model						AttachmentModel;
    }
}
