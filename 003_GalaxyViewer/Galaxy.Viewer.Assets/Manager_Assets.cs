/*
 * Manages every asset the viewer uses: GetAsset returns an asset already in the store, or builds
 * one of the requested type, reads its meta file and source from disk, and queues meta or data
 * request packets when a standard asset is missing either. Queued packets go out over a pool of
 * secondary network channels: a once-per-second update opens between two and eight channels, sized
 * to the queue, and each ready or message event sends one more packet on its channel or marks it
 * idle. Idle connected channels are closed one at a time after a 30-second countdown. Responses
 * fill in the asset, save its bytes to the cache folder, load it through the content manager or an
 * IO reader, and fire the callbacks stored for its ID. Initialize must run after the constructor
 * and before any GetAsset call, since it creates the readers and channels and loads the blank
 * texture; at login the manager prefetches 19 default assets and reports the result to the
 * gatekeeper.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Client;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Chat;
using Galaxy.Viewer.TaskQueue;
using Galaxy.Viewer.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galaxy.Viewer.Assets
{
	#region Asset Manager
	/// <summary>
	/// Built with the content manager that loads textures, fonts and shaders; the constructor needs
	/// Content and Content/Data folders under the assembly path or it throws.
	/// </summary>
	internal class Manager_Assets : ManagerBase
	{
		/// <summary>
		/// Every asset requested so far, keyed by asset ID, whether it is loading, loaded or in
		/// error; no method here removes entries, and AssetRelease only lowers the ref count.
		/// </summary>
		private readonly Dictionary<Guid, IAssetBase> AssetStore;
		private readonly Controller_Callbacks CallbackController;
		/// <summary>
		/// Keyed by network connection ID so channel open, close and message events can be matched
		/// to the channel's InUse, Closing and HasError flags.
		/// </summary>
		private readonly Dictionary<Guid, AssetChannel> AssetChannels;
		/// <summary>
		/// Request packets waiting for a free channel; it is also the lock that guards the channel
		/// counters and flags.
		/// </summary>
		private readonly Queue<NetworkPacket> NetworkQueue;
		/// <summary>
		/// Assets with a meta or data request in flight, keyed by asset ID, because responses carry
		/// only the ID and must find the same object handed out by GetAsset.
		/// </summary>
		private readonly Dictionary<Guid, IAssetBase> AssetDownloads;
		/// <summary>
		/// Pending uploads keyed by the job's RequestID, which the server echoes back in its
		/// response.
		/// </summary>
		private readonly Dictionary<Guid, AssetUploadJob> AssetUploads;
		/// <summary>
		/// Also the number of channels created in Initialize and the error count at which
		/// Network_FlushPacketQueue throws.
		/// </summary>
		private readonly int FetchConcurrencyMax = 8;
		private readonly int FetchConcurrencyMin = 2;
		/// <summary>
		/// Seconds counted down by LoopUpdate_Second between closing one idle channel and the next.
		/// </summary>
		private readonly int DefaultCloseTime = 30;

		/// <summary>
		/// Used only for Texture, Font and Shader assets, which load from a relative path rather
		/// than from raw bytes.
		/// </summary>
		internal ContentManager MGContent;
		/// <summary>
		/// Loaded from the Data folder in Initialize and pinned with a maximum ref count.
		/// </summary>
		internal Asset_Texture BlankTexture;

		/// <summary>
		/// Connected channels: raised on a channel's first ready event, lowered when
		/// LoopUpdate_Second disconnects it.
		/// </summary>
		private int Channels_Open;
		/// <summary>
		/// Channels opened for sending that have not yet gone idle; flushing only starts while this
		/// is zero.
		/// </summary>
		private int Channels_InUse;
		/// <summary>
		/// Channels that closed without being asked to; once this reaches FetchConcurrencyMax the
		/// next flush throws.
		/// </summary>
		private int Channels_InError;
		/// <summary>
		/// Countdown for idle-channel closing; reset to DefaultCloseTime by every channel ready
		/// event.
		/// </summary>
		private int CloseTimeOut;

		/// <summary>
		/// Builds request packets and decodes meta, data and upload responses.
		/// </summary>
		private readonly PEncoder_Assets PacketEncoder;
		/// <summary>
		/// The readers are created in Initialize and stay null until then; Load_AssetFile picks one
		/// by asset type.
		/// </summary>
		private IO_Model Reader_Models;
		private IO_Animation Reader_Animation;
		private IO_Material Reader_Material;
		private IO_Clothing Reader_Clothing;
		private IO_AssetMeta Reader_Meta;
		private IO_Landmarks Reader_Landmarks;
		private IO_Text Reader_Text;

		// base propeties
		internal DefaultAssetIDs GetDefaultID { get; private set; }
		/// <summary>
		/// Root folder; the subfolders below are relative names ending in a separator, joined as
		/// PathBase + subfolder + the asset ID in "N" format + extension.
		/// </summary>
		internal static string PathBase { get; set; }
		internal static string PathTemp { get; set; }
		private static string PathMeta { get; set; }
		/// <summary>
		/// Static so the static helpers GetAbsoluteFilePath and CleanImportDirectory can build
		/// paths.
		/// </summary>
		internal static string PathCache { get; private set; }
		internal static string PathData { get; private set; }

		// Login DRS
		private int DefaultAssetsWaiting;
		/// <summary>
		/// Prefetched default assets that reached their callback without being Loaded; any failure
		/// makes the login step report an error.
		/// </summary>
		private int DefaultAssetsFailed;

		// switched by input argument flag
		internal bool ClearCacheOnShutdown;

		/// <summary>
		/// The content manager is stored for later loads; directories are checked and created
		/// before subscribing to the update loop.
		/// </summary>
		internal Manager_Assets(ContentManager MonoContent)
		{
			// references other manager
			MGContent = MonoContent;

			//Override base path with correct file system path
			PathBase = BaseUtils.AssemblyPath + "Content" + Path.DirectorySeparatorChar;
			// Kept relative because the same SubFolder + ID string is passed to the content
			// manager's Load, while file checks prefix PathBase.
			PathCache = "Cache" + Path.DirectorySeparatorChar;
			PathData = "Data" + Path.DirectorySeparatorChar;
			PathMeta = "Meta" + Path.DirectorySeparatorChar;
			PathTemp = "Temp" + Path.DirectorySeparatorChar;

			AssetChannels = new Dictionary<Guid, AssetChannel>();

			AssetStore = new Dictionary<Guid, IAssetBase>();
			AssetDownloads = new Dictionary<Guid, IAssetBase>();
			AssetUploads = new Dictionary<Guid, AssetUploadJob>();

			CallbackController = new Controller_Callbacks();

			// packet building, network queue and processing
			PacketEncoder = new PEncoder_Assets();
			NetworkQueue = new Queue<NetworkPacket>();

			GetDefaultID = new DefaultAssetIDs();

			// Make sure the data and cache directories exist
			if (!Directory.Exists(PathBase) || !Directory.Exists(PathBase + PathData))
			{
				// Data holds the default assets shipped with the viewer; without it the manager
				// cannot start.
				throw new Exception("Default asset files are missing, reinstall required!");
			}

			// Cache and Meta hold downloaded files, so they are created on demand; Temp is not
			// created here.
			if (!Directory.Exists(PathBase + PathCache)) { Directory.CreateDirectory(PathBase + PathCache); }
			if (!Directory.Exists(PathBase + PathMeta)) { Directory.CreateDirectory(PathBase + PathMeta); }

			// Register for recurring update event to manage connections
			Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.TimeSecond, Enum_UpdateEventSort.Assets, Enum_LoopEventTarget.All, LoopUpdate_Second);
		}

		/// <summary>
		/// Order matters: the readers must exist before the blank texture is loaded, and the
		/// network events must be hooked before the channels are requested.
		/// </summary>
		override internal void Initialize()
		{
			Reader_Models = new IO_Model();
			Reader_Animation = new IO_Animation();
			Reader_Material = new IO_Material();
			Reader_Clothing = new IO_Clothing();
			Reader_Meta = new IO_AssetMeta();
			Reader_Landmarks = new IO_Landmarks();
			Reader_Text = new IO_Text();

			// Source path of the blank texture in Data versus its copy in Cache, both absolute.
			string ImportAsset = GetAbsoluteFilePath(GetDefaultID.tex_blank, true, Enum_AssetType.Texture);
			string CacheAsset = GetAbsoluteFilePath(GetDefaultID.tex_blank, false, Enum_AssetType.Texture);

			// make sure a copy exists in the cache for the MG Pipeline to use for preview
			if (!File.Exists(CacheAsset))
			{
				// Copied once; an existing cache copy is left as it is.
				File.Copy(ImportAsset, CacheAsset);
			}

			// grab the blank texture
			BlankTexture = GetAsset<Asset_Texture>(GetDefaultID.tex_blank, PathData);
			// Pinned so that AssetRelease calls can never bring its count down to zero.
			BlankTexture.GetRefCount = int.MaxValue;
			// GetAsset already throws if the Data file is missing; this also catches a load that
			// returned without setting Loaded.
			if (BlankTexture.GetState != Enum_AssetState.Loaded) { throw new Exception("Content Missing: Default blank texture not found!"); }

			// create asset download channel events
			Manager.Network.Event_SecondaryChannelOpen += Event_AssetChannelReady;
			// Hooked before channels are requested so that no open, close or message event from
			// them is missed.
			Manager.Network.Event_SecondaryChannelClose += Event_AssetChannelClosed;
			Manager.Network.Event_SecondaryChannelMessage += Event_AssetChannelMessage;

			// Create asset download channels - comms manager checks pool and returns existing closed channels instead of new if available
			for (int intCount = 0; intCount < FetchConcurrencyMax; intCount++)
			{
				INetworkClient connection = Manager.Network.Secondary_RequestNewChannel();
				// ChannelNumber is 1-based and only appears in the asset report.
				AssetChannels.Add(connection.ConnectionID, new AssetChannel(intCount + 1, connection));
			}

			// Subscribe to login drs for asset pre-fetch
			DefaultAssetsWaiting = 19;
			// DefaultAssetsWaiting must equal the number of prefetches in Universe_DRSRequest
			// (19), because LoginDRS_DefaultAssetLoaded reports to the gatekeeper only when it
			// counts down to zero.
			Manager.Gatekeeper.DRS_Universe.Subscribe(DefaultAssetsWaiting, Enum_DRSOrder.Normal, Universe_DRSRequest);

			// subscribe for chat commands
			Manager.Chat.Command_Add("asset report", Console_PrintReport);
		}

		/// <summary>
		/// Each prefetch uses the Cache folder, so a missing asset is downloaded; an asset already
		/// loaded gets its callback queued at once, and the others run it when their download
		/// finishes. Adding or removing a line here means changing the 19 in Initialize.
		/// </summary>
		private void Universe_DRSRequest()
		{
			// pre-fetch some assets
			GetAsset<Asset_Material>(GetDefaultID.mat_blank, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_terrain_grass, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_terrain_sand, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_terrain_rock, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_terrain_snow, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_terrain_water, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_terrain_detail, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_sun, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_moon, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_stars, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Texture>(GetDefaultID.tex_particle1, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Geometry>(GetDefaultID.geo_skybox, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Geometry>(GetDefaultID.geo_sphere, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Geometry>(GetDefaultID.geo_cube, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Geometry>(GetDefaultID.geo_billboard, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Shader>(GetDefaultID.sha_terrain, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Shader>(GetDefaultID.sha_water, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Shader>(GetDefaultID.sha_model_static, LoginDRS_DefaultAssetLoaded);
			GetAsset<Asset_Shader>(GetDefaultID.sha_model_skinned, LoginDRS_DefaultAssetLoaded);
		}

		internal void SaveLog()
		{

		}

		/// <summary>
		/// Runs once per second. A flush starts a new batch only when no channel is busy; while
		/// channels are busy they drain the queue themselves through Event_AssetChannelReady.
		/// </summary>
		private void LoopUpdate_Second(GameTime gameTime)
		{
			// check queue and process
			if (NetworkQueue.Count > 0 && Channels_InUse == 0)
			{
				lock (NetworkQueue) { Network_FlushPacketQueue(); }
			}
			// close open channels
			else if (Channels_Open > 0)
			{
				// CloseTimeOut is reset to 30 by channel activity, so the first close comes on the
				// tick after it has counted below zero, about 31 seconds after the last activity.
				if (CloseTimeOut < 0) // only close an extra channel every x seconds
				{
					lock (NetworkQueue)
					{
						// Walks the channels from the end of the dictionary's order, and takes the
						// first one that is idle and still connected.
						foreach (var channels in AssetChannels.Reverse())
						{
							if (!channels.Value.InUse && channels.Value.Connection.CommunicationState == CommunicationStates.Connected)
							{
								Channels_Open--;
								// Marked Closing so Event_AssetChannelClosed does not count this
								// disconnect as an error.
								channels.Value.Closing = true;
								channels.Value.Connection.Disconnect();
								CloseTimeOut = DefaultCloseTime;
								// Only one channel is closed per timeout.
								return;
							}
						}
						// When no channel qualifies, CloseTimeOut stays below zero, so the search
						// repeats on the next tick.
						return;
					}
				}

				CloseTimeOut--;
			}
		}

		/// <summary>
		/// Aims for one channel per ten queued packets, rounded up and clamped to 2..8, counting
		/// channels already open. Examples: 25 packets give ceil(2.5) = 3; 3 packets give 1, raised
		/// to 2; 100 give 10, cut to 8.
		/// </summary>
		private void Network_FlushPacketQueue()
		{
			int channelsOpenedCount = Channels_Open;
			int requiredChannels = Convert.ToInt32(Math.Ceiling(NetworkQueue.Count / 10f));
			if (requiredChannels > FetchConcurrencyMax) { requiredChannels = FetchConcurrencyMax; }
			else if (requiredChannels < FetchConcurrencyMin) { requiredChannels = FetchConcurrencyMin; }

			if (Channels_InError >= FetchConcurrencyMax)
			{
				throw new Exception("Asset channel errors are greater or equal to FetchConcurrencyMax");
			}

			foreach (KeyValuePair<Guid, AssetChannel> channels in AssetChannels)
			{
				if (!channels.Value.InUse && !channels.Value.HasError)
				{
					// Opening only marks the channel InUse; the packet itself is sent when the
					// channel's ready event fires.
					if (Manager.Network.Secondary_OpenConnection(channels.Value.Connection))
					{
						channels.Value.InUse = true;
						Channels_InUse++;
						channelsOpenedCount++;
					}

					// Stops at the target, or earlier once there are as many channels as queued
					// packets, e.g. 1 packet opens 1 channel despite the minimum of 2.
					if (channelsOpenedCount >= requiredChannels) { break; }
					else if (channelsOpenedCount >= NetworkQueue.Count) { return; }
				}
			}
		}

		#region Public Methods

		/// <summary>
		/// Only lowers the reference count; unknown IDs are ignored and nothing is unloaded here.
		/// </summary>
		internal void AssetRelease(Guid AssetID)
		{
			lock (AssetStore)
			{
				if (AssetStore.ContainsKey(AssetID))
				{
					AssetStore[AssetID].GetRefCount--;
				}
			}
		}

		#endregion Public Methods

		#region Network Packets

		// Tasks assigned to AssetChannel, Network Callbacks
		private void Network_AssetMeta(INetworkClient channel, NetworkPacket packet)
		{
			NetResponse_AssetMeta readPacket = PacketEncoder.ReadResponse_AssetMeta(packet);

			IAssetBase referenceAsset;
			lock (AssetDownloads)
			{
				// A response that no pending download can claim throws, since there is no asset
				// object to fill in.
				if (AssetDownloads.ContainsKey(readPacket.asset_id)) { referenceAsset = AssetDownloads[readPacket.asset_id]; }
				else { throw new Exception("Received asset meta data for unknown asset!"); }
			}

			if (readPacket.asset_success)
			{
				// On success the meta is written on a background task and the data request
				// follows; the asset stays in AssetDownloads until its data arrives.
				referenceAsset.GetSize = Convert.ToInt32(readPacket.asset_size);
				referenceAsset.GetFileFormatVersion = readPacket.asset_format_version;
				referenceAsset.GetAccessTime = GalaxyTimeStamp.Now;
				Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(MetaFile_Write, readPacket.asset_id));
				QueueDataDownload(readPacket.asset_id, referenceAsset);
			}
			else
			{
				// On failure the download ends here: the asset is marked Error and its waiting
				// callbacks run with it.
				referenceAsset.GetState = Enum_AssetState.Error;
				lock (AssetDownloads)
				{
					AssetDownloads.Remove(readPacket.asset_id);
				}
				CallbackController.TriggerCallbacks(referenceAsset.GetAssetID, referenceAsset);
			}
		}

		private void Network_AssetData(INetworkClient channel, NetworkPacket packet)
		{
			NetResponse_AssetData readPacket = PacketEncoder.ReadResponse_AssetData(packet);

			IAssetBase referenceAsset;
			lock (AssetDownloads)
			{
				if (AssetDownloads.ContainsKey(readPacket.asset_id)) { referenceAsset = AssetDownloads[readPacket.asset_id]; }
				else { throw new Exception("Received asset data for unknown asset!"); }
			}

			if (readPacket.asset_success)
			{
				// The bytes are saved to Cache, then parsed from memory; the channel's StatsCount
				// counts successful data downloads.
				Cache_Save(referenceAsset, readPacket.asset_data);
				AssetChannels[channel.ConnectionID].StatsCount++;
				// The path has no PathBase because the content manager types load from it; the
				// byte-based readers use assetData directly.
				Load_AssetFile(referenceAsset, PathCache + referenceAsset.GetAssetID.ToString("N"), readPacket.asset_data);

				// clear memory
				readPacket.asset_data = null;
			}
			else
			{
				referenceAsset.GetState = Enum_AssetState.Error;
			}

			// Removed on both success and failure, so a later GetAsset finds the stored asset and
			// never requests it again.
			lock (AssetDownloads)
			{ AssetDownloads.Remove(readPacket.asset_id); }

			CallbackController.TriggerCallbacks(referenceAsset.GetAssetID, referenceAsset);
		}

		private void Network_UploadResponse(INetworkClient channel, NetworkPacket packet)
		{
			NetResponse_AssetUpload readPacket = PacketEncoder.ReadResponse_AssetUpload(packet);

			// Responses for a RequestID not pending are ignored.
			if (AssetUploads.ContainsKey(readPacket.RequestID))
			{
				AssetUploadJob jobRef;
				lock (AssetUploads)
				{
					jobRef = AssetUploads[readPacket.RequestID];
					if (readPacket.IsSuccess)
					{
						jobRef.UploadState = Enum_UploadState.upload_success;
						if (readPacket.ContainsOverride)
						{
							jobRef.OverrideID = readPacket.OverrideID;
						}
					}
					else
					{
						// An empty failure still gets a message so the callback always has text to
						// show.
						jobRef.ErrorMsg = readPacket.ContainsMsg ? readPacket.Message : "No error was sent from server";
						jobRef.UploadState = Enum_UploadState.upload_failed;
					}
					AssetUploads.Remove(readPacket.RequestID);
				}

				// The job's callback runs on the loop update with the job's RequestID as TaskID.
				Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(jobRef.Event_AssetUpload, new BaseTaskEventArgs() { TaskID = jobRef.RequestID }));
			}
		}

		#endregion Network Packets

		#region Network Events

		/// <summary>
		/// Raised with WasOpen false when a channel first opens, and with true after each handled
		/// message. Each call sends exactly one queued packet or marks the channel idle, so a
		/// channel carries one request at a time.
		/// </summary>
		private void Event_AssetChannelReady(INetworkClient connection, bool WasOpen)
		{
			CloseTimeOut = DefaultCloseTime;
			if (AssetChannels.ContainsKey(connection.ConnectionID))
			{
				lock (NetworkQueue)
				{
					if (!WasOpen) { Channels_Open++; }

					// if queue has packets - send one on this channel
					if (NetworkQueue.Count > 0) { connection.SendMessage(NetworkQueue.Dequeue()); }
					else // or set channel to not in use
					{
						// Pairs with the increment made when Network_FlushPacketQueue opened this
						// channel.
						Channels_InUse--;
						AssetChannels[connection.ConnectionID].InUse = false;
					}
				}
			}
			else { throw new Exception("Open connection event raised for unknown channel"); }
		}

		/// <summary>
		/// Handles the response inline; messages from connections outside the pool are ignored, and
		/// unknown packet types are skipped.
		/// </summary>
		private void Event_AssetChannelMessage(INetworkClient connection, NetworkPacket packet)
		{
			// nothing async
			if (AssetChannels.ContainsKey(connection.ConnectionID))
			{
				switch ((Enum_AssetPacket)packet.PacketType)
				{
					case Enum_AssetPacket.AssetMetaResponse:
						Network_AssetMeta(connection, packet);
						break;

					case Enum_AssetPacket.AssetDataResponse:
						Network_AssetData(connection, packet);
						break;

					case Enum_AssetPacket.MasterUpload:
						Network_UploadResponse(connection, packet);
						break;
				}

				// Whatever the packet type, the channel is then reused for the next queued packet.
				Event_AssetChannelReady(connection, true);
			}
		}

		/// <summary>
		/// Frees a channel that closed while busy; a close that LoopUpdate_Second did not start
		/// sets HasError, which keeps Network_FlushPacketQueue from using that channel again.
		/// </summary>
		private void Event_AssetChannelClosed(INetworkClient connection)
		{
			if (AssetChannels.ContainsKey(connection.ConnectionID))
			{
				lock (NetworkQueue)
				{
					if (AssetChannels[connection.ConnectionID].InUse)
					{
						AssetChannels[connection.ConnectionID].InUse = false;
						Channels_InUse--;
					}

					if (!AssetChannels[connection.ConnectionID].Closing)
					{
						AssetChannels[connection.ConnectionID].HasError = true;
						Channels_InError++;
					}
				}
			}
		}

		#endregion Network Events

		#region Private Methods

		/// <summary>
		/// If the ID is already pending, the first asset object is kept, but a request packet is
		/// still queued; it is sent at the next flush or channel ready event.
		/// </summary>
		private void QueueMetaDownload(Guid assetId, IAssetBase baseAsset)
		{
			lock (AssetDownloads)
			{
				if (!AssetDownloads.ContainsKey(assetId))
				{
					AssetDownloads.Add(assetId, baseAsset);
				}
			}

			NetRequest_Asset requestPacket = new NetRequest_Asset()
			{
				asset_id = assetId,
				asset_meta = true
			};

			NetworkPacket packet = PacketEncoder.BuildRequest_Asset(requestPacket);

			lock (NetworkQueue)
			{
				NetworkQueue.Enqueue(packet);
			}
		}

		/// <summary>
		/// Called by GetAsset when meta exists but the source file is missing, and by
		/// Network_AssetMeta after meta arrives, where the entry already exists.
		/// </summary>
		private void QueueDataDownload(Guid assetId, IAssetBase baseAsset)
		{
			lock (AssetDownloads)
			{
				if (!AssetDownloads.ContainsKey(assetId))
				{
					AssetDownloads.Add(assetId, baseAsset);
				}
			}

			NetRequest_Asset requestPacket = new NetRequest_Asset()
			{
				asset_id = assetId,
				asset_meta = false
			};

			NetworkPacket packet = PacketEncoder.BuildRequest_Asset(requestPacket);

			lock (NetworkQueue)
			{
				NetworkQueue.Enqueue(packet);
			}
		}

		/// <summary>
		/// The task arguments carry the asset ID and the asset itself, which
		/// LoginDRS_DefaultAssetLoaded reads back from RequestObject.
		/// </summary>
		private void StoreCallback(IAssetBase baseAsset, TaskQueueDelegate CallBack)
		{
			BaseTaskEventArgs TaskArgs = new BaseTaskEventArgs()
			{
				TaskID = baseAsset.GetAssetID,
				RequestObject = baseAsset
			};

			// An Unloaded asset has its callback held until TriggerCallbacks fires for its ID; a
			// Loaded or Error asset has it queued for the next loop update.
			if (baseAsset.GetState == Enum_AssetState.Unloaded)
			{
				// If asset isn't finished queue it up to be called when done
				CallbackController.StoreCallback(CallBack, TaskArgs);
			}
			else
			{
				// Schedule callback to prevent constant load of data kicking other stuff down the queue
				TaskQueueWorkItem WorkItem = new TaskQueueWorkItem(CallBack, TaskArgs);
				Manager.TaskQueue.QueueTask_LoopUpdate(WorkItem);
			}
		}

		/// <summary>
		/// The key is the job's RequestID; the state is set to upload_started when the packet is
		/// built, before it is sent.
		/// </summary>
		private void QueueAssetUpload(Guid assetId, AssetUploadJob uploadJob)
		{
			lock (AssetUploads)
			{
				if (!AssetUploads.ContainsKey(assetId))
				{
					AssetUploads.Add(assetId, uploadJob);
				}
			}

			NetRequest_AssetUpload requestPacket = new NetRequest_AssetUpload()
			{
				asset_id = assetId,
				inventory_name = uploadJob.InventoryName,
				inventory_folder = uploadJob.TargetInventoryFolder,
				asset_type = uploadJob.AssetType,
				asset_format_version = uploadJob.AssetFormatVersion,
				asset_data = uploadJob.AssetByteData
			};
			uploadJob.UploadState = Enum_UploadState.upload_started;

			NetworkPacket packet = PacketEncoder.BuildRequest_AssetUpload(requestPacket);

			lock (NetworkQueue)
			{
				NetworkQueue.Enqueue(packet);
			}
		}

		/// <summary>
		/// Returns false when a job with the same RequestID is still pending; the callback is
		/// attached to the job and runs when the server responds.
		/// </summary>
		internal bool Asset_Upload(AssetUploadJob mUploadJob, TaskQueueDelegate callback)
		{
			if (!AssetUploads.ContainsKey(mUploadJob.RequestID))
			{
				mUploadJob.Event_AssetUpload = callback;
				QueueAssetUpload(mUploadJob.RequestID, mUploadJob);
				return true;
			}
			return false;
		}

		internal Asset_Model AddLocalEditedModelAsset(Guid useAssetId, Asset_Model editedAsset)
		{
			// An existing entry wins; the as cast returns null if that entry is not a model.
			if (AssetStore.ContainsKey(useAssetId)) { return AssetStore[useAssetId] as Asset_Model; }

			Asset_Model newAsset;
			// The edited model is cloned under the new ID so the stored asset's ID matches its
			// key.
			if (editedAsset.GetAssetID != useAssetId)
			{
				newAsset = Asset_Model.Clone(editedAsset, useAssetId);
			}
			else
			{
				newAsset = editedAsset;
			}

			AssetStore.Add(useAssetId, newAsset);
			return newAsset;
		}

		/// <summary>
		/// Dictionary.Add throws if the ID is already stored; marking it Loaded lets GetAsset
		/// return it without touching disk or network.
		/// </summary>
		internal void AddLocalEditedGeometry(Asset_Geometry geometry)
		{
			AssetStore.Add(geometry.GetAssetID, geometry);
			geometry.GetState = Enum_AssetState.Loaded;
		}

		#endregion Private Methods

		#region Asset IO

		/// <summary>
		/// The overloads differ only in defaults: no callback, the Cache folder, and Unknown type,
		/// which only clothing rejects.
		/// </summary>
		internal T GetAsset<T>(Guid assetID)
		{
			// Basic version if no callback or caching location
			return GetAsset<T>(assetID, null, Enum_AssetType.Unknown, PathCache);
		}

		internal T GetAsset<T>(Guid assetID, TaskQueueDelegate callback)
		{
			// simple version if no caching location
			return GetAsset<T>(assetID, callback, Enum_AssetType.Unknown, PathCache);
		}

		internal T GetAsset<T>(Guid assetID, string subFolder)
		{
			// basic version if no callback
			return GetAsset<T>(assetID, null, Enum_AssetType.Unknown, subFolder);
		}

		internal T GetAsset<T>(Guid assetID, TaskQueueDelegate callback, string subFolder)
		{
			// version with callback and caching location
			return GetAsset<T>(assetID, callback, Enum_AssetType.Unknown, subFolder);
		}

		/// <summary>
		/// For Asset_Clothing the type must be ClothingHead, ClothingUpper, ClothingLower or
		/// ClothingEye; the full GetAsset throws on any other.
		/// </summary>
		internal T GetAsset<T>(Guid assetID, Enum_AssetType enClothing, TaskQueueDelegate callback)
		{
			// simple clothing asset version (specifying clothing type)
			return GetAsset<T>(assetID, callback, enClothing, PathCache);
		}

		//Method to grab asset from asset manager. Starts loading if asset is not in manager
		internal T GetAsset<T>(Guid AssetID, TaskQueueDelegate CallBack, Enum_AssetType enAssetType, string SubFolder)
		{
			IAssetBase baseAsset = null;

			// The lock is held across creation, disk reads and queuing, so two callers asking for
			// the same ID get the same object and only one download.
			lock (AssetStore)
			{

				// A stored asset is returned in whatever state it is in, possibly still Unloaded
				// or Error; callers that need it loaded pass a callback.
				if (AssetStore.ContainsKey(AssetID))
				{
					baseAsset = AssetStore[AssetID];
				}
				else
				{
					if (SubFolder == string.Empty) { SubFolder = Manager_Assets.PathCache; }
					// For example the Cache folder gives "Cache" + separator + 32 hex digits; the
					// extension is added where needed.
					string PathToUse = SubFolder + AssetID.ToString("N");

					// T alone picks the concrete class; enAssetType matters only for clothing.
					Type tyTraget = typeof(T);

					#region All viable asset types

					#region Geometry
					if (tyTraget == typeof(Asset_Geometry))
					{
						baseAsset = new Asset_Geometry(AssetID);
					}
					#endregion
					#region Material
					else if (tyTraget == typeof(Asset_Material))
					{
						baseAsset = new Asset_Material(AssetID);
					}
					#endregion
					#region Texture
					else if (tyTraget == typeof(Asset_Texture))
					{
						baseAsset = new Asset_Texture(AssetID);
					}
					#endregion
					#region Model
					else if (tyTraget == typeof(Asset_Model))
					{
						baseAsset = new Asset_Model(AssetID);
					}
					#endregion
					#region Clothing
					else if (tyTraget == typeof(Asset_Clothing))
					{
						switch (enAssetType)
						{
							case Enum_AssetType.ClothingHead:
							case Enum_AssetType.ClothingUpper:
							case Enum_AssetType.ClothingLower:
							case Enum_AssetType.ClothingEye:
								baseAsset = new Asset_Clothing(AssetID, enAssetType);
								break;
							default:
								throw new Exception("Asset manager was asked for an unknown clothing asset type " + enAssetType.ToString());
						}
					}
					#endregion
					#region Skin
					else if (tyTraget == typeof(Asset_AvatarSkin))
					{
						baseAsset = new Asset_AvatarSkin(AssetID);
					}
					#endregion
					#region Landmark
					else if (tyTraget == typeof(Asset_Landmark))
					{
						baseAsset = new Asset_Landmark(AssetID);
					}
					#endregion
					#region Animation
					else if (tyTraget == typeof(Asset_Animation))
					{
						baseAsset = new Asset_Animation(AssetID);
					}
					#endregion
					#region Shader
					else if (tyTraget == typeof(Asset_Shader))
					{
						baseAsset = new Asset_Shader(AssetID);
					}
					#endregion
					#region Font
					else if (tyTraget == typeof(Asset_Font))
					{
						baseAsset = new Asset_Font(AssetID);
					}
					#endregion
					#region Text
					else if (tyTraget == typeof(Asset_Text))
					{
						baseAsset = new Asset_Text(AssetID);
					}
					#endregion
					else
					{
						// An unsupported T throws before anything is stored.
						throw new Exception("Asset manager was asked for an unknown asset type " + typeof(T).ToString());
					}
					#endregion

					// Any folder whose name starts with "Temp" marks an import preview, and the
					// Data folder a default asset; otherwise the cache type stays as the asset's
					// constructor set it.
					if (PathToUse.StartsWith("Temp"))
					{
						baseAsset.CacheType = Enum_AssetCacheType.ImportPreview;
					}
					else if (SubFolder == Manager_Assets.PathData)
					{
						baseAsset.CacheType = Enum_AssetCacheType.DefaultAsset;
					}

					// Add the asset to the store
					AssetStore.Add(AssetID, baseAsset);
					// check to see if meta data exists
					bool MetaRead = MetaFile_Read(baseAsset);

					// check to see if source data exists
					bool SourceExists = MetaRead
						&& File.Exists(Manager_Assets.PathBase + PathToUse + baseAsset.GetExtention);

					// The asset is in the store before these checks, so even one still downloading
					// is found by later requests. MetaFile_Read returns true without a file for
					// non-standard assets, so for them only the source file decides.
					if (!MetaRead || SourceExists == false)
					{
						// A standard asset without meta asks for meta first, and data follows once
						// meta arrives; with meta but no source, only data is requested. Missing
						// default or preview files throw, and the entry stays in the store.
						switch (baseAsset.CacheType)
						{
							case Enum_AssetCacheType.Standard:
								if (!MetaRead) // download meta or meta and data if missing data
								{ QueueMetaDownload(AssetID, baseAsset); }
								else
								{ QueueDataDownload(AssetID, baseAsset); }
								break;

							case Enum_AssetCacheType.DefaultAsset:
								throw new Exception("Missing default content " + tyTraget.ToString() + " " + AssetID.ToString());

							case Enum_AssetCacheType.ImportPreview:
								throw new Exception("Missing preview content " + tyTraget.ToString() + " " + AssetID.ToString());
						}
					}
					else
					{
						// good to load asset we have it ready to go
						Load_AssetFile(baseAsset, PathToUse, new byte[0]);
						// double check asset was loaded propperly
						if (baseAsset.GetState != Enum_AssetState.Loaded)
						{
							// Load_AssetFile sets Loaded only after a successful read, so any
							// other state means the load failed.
							throw new Exception("Content Load Error " + tyTraget.ToString() + " " + AssetID.ToString());
						}
					}
				}
			}
			// The callback is registered after the lock is released; the return does not wait for
			// the load.
			if (CallBack != null)
			{ StoreCallback(baseAsset, CallBack); }

			//last gate before returning asset
			if (baseAsset is T someAsset)
			{
				return someAsset;
			}
			else
			{
				// Returns default when the stored asset has another type, e.g. an ID first
				// requested as a texture and later as a material.
				return default;
			}
		}

		//Method to write raw data to disk
		private static void Cache_Save(IAssetBase obAsset, byte[] assetData)
		{
			//don't write what doesn't exist - prevent invalid files from being written
			if (obAsset.GetFileFormatVersion == 0 || assetData == null)
			{ return; }

			// The file goes into Cache under the asset's ID and extension; an existing file is
			// never overwritten, so each ID is written once.
			string strPath = Manager_Assets.PathBase + Manager_Assets.PathCache + obAsset.GetAssetID.ToString("N") + obAsset.GetExtention;

			if (File.Exists(strPath) == false)
			{ File.WriteAllBytes(strPath, assetData); }
		}

		//Method to load asset data from disk into memory
		private void Load_AssetFile(IAssetBase obAsset, string strPath, byte[] assetData)
		{
			// lazy update last access time
			if (obAsset.CacheType == Enum_AssetCacheType.Standard)
			{
				// Only standard assets track access time, and it is written at most once per hour.
				// Example: last access 1000, then at 4599 nothing is written, and at 4600 the time
				// is updated and the meta rewritten on a background task.
				uint now = GalaxyTimeStamp.Now;
				if (now >= obAsset.GetAccessTime + 3600) // one hour
				{
					obAsset.GetAccessTime = now;
					Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(MetaFile_Write, obAsset.GetAssetID));
				}
			}

			// Textures, fonts and shaders load through the content manager from strPath with no
			// extension and ignore assetData. The other types parse bytes and read PathBase +
			// strPath + extension when assetData is empty, as it is when GetAsset passes new
			// byte[0].
			switch (obAsset.GetAssetType)
			{
				case Enum_AssetType.Texture:
					((Asset_Texture)obAsset).GetTexture = MGContent.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(strPath);
					break;
				case Enum_AssetType.Material:
					if (assetData.Length == 0)
					{
						assetData = File.ReadAllBytes(Manager_Assets.PathBase + strPath + obAsset.GetExtention);
					}
					Reader_Material.Read_Material((Asset_Material)obAsset, assetData);
					break;
				case Enum_AssetType.Font:
					((Asset_Font)obAsset).GetFont = MGContent.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>(strPath);
					break;
				case Enum_AssetType.Shader:
					((Asset_Shader)obAsset).GetEffect = MGContent.Load<Microsoft.Xna.Framework.Graphics.Effect>(strPath);
					break;
				case Enum_AssetType.Model:
					if (assetData.Length == 0)
					{
						assetData = File.ReadAllBytes(Manager_Assets.PathBase + strPath + obAsset.GetExtention);
					}
					Reader_Models.Read_Model((Asset_Model)obAsset, assetData);
					break;
				case Enum_AssetType.Geometry:
					if (assetData.Length == 0)
					{
						assetData = File.ReadAllBytes(Manager_Assets.PathBase + strPath + obAsset.GetExtention);
					}
					Reader_Models.Read_Geometry((Asset_Geometry)obAsset, assetData);
					break;
				case Enum_AssetType.Animation:
					if (assetData.Length == 0)
					{
						assetData = File.ReadAllBytes(Manager_Assets.PathBase + strPath + obAsset.GetExtention);
					}
					Reader_Animation.Read_Animation((Asset_Animation)obAsset, assetData);
					break;
				case Enum_AssetType.AvatarSkin:
					if (assetData.Length == 0)
					{
						assetData = File.ReadAllBytes(Manager_Assets.PathBase + strPath + obAsset.GetExtention);
					}
					Reader_Clothing.Read_Skin((Asset_AvatarSkin)obAsset, assetData);
					break;
				case Enum_AssetType.ClothingUpper:
				case Enum_AssetType.ClothingLower:
				case Enum_AssetType.ClothingEye:
				case Enum_AssetType.ClothingHead:
					if (assetData.Length == 0)
					{
						assetData = File.ReadAllBytes(Manager_Assets.PathBase + strPath + obAsset.GetExtention);
					}
					Reader_Clothing.Read_Clothing((Asset_Clothing)obAsset, assetData);
					break;
				case Enum_AssetType.Landmark:
					if (assetData.Length == 0)
					{
						assetData = File.ReadAllBytes(Manager_Assets.PathBase + strPath + obAsset.GetExtention);
					}
					Reader_Landmarks.Read((Asset_Landmark)obAsset, assetData);
					break;
				case Enum_AssetType.Text:
					if (assetData.Length == 0)
					{
						assetData = File.ReadAllBytes(Manager_Assets.PathBase + strPath + obAsset.GetExtention);
					}
					Reader_Text.Read((Asset_Text)obAsset, assetData);
					break;
				default:
					// An unsupported type throws before the state is set, so the asset is not
					// marked Loaded.
					throw new Exception("Asset Manager Unable To Read Asset Type: " + obAsset.GetAssetType.ToString());
			}

			obAsset.GetState = Enum_AssetState.Loaded;
		}

		/// <summary>
		/// Runs on a background task with TaskID as the asset ID and writes Meta/&lt;id&gt;.met;
		/// IDs not in the store are skipped.
		/// </summary>
		private void MetaFile_Write(BaseTaskEventArgs e)
		{
			if (AssetStore.ContainsKey(e.TaskID))
			{
				IAssetBase assetData;
				lock (AssetStore)
				{
					assetData = AssetStore[e.TaskID];
				}
				Reader_Meta.Write_Meta(Manager_Assets.PathBase + Manager_Assets.PathMeta + e.TaskID.ToString("N") + ".met", assetData);
			}
		}

		// returns true if complete meta data used and asset source exists
		private bool MetaFile_Read(IAssetBase assetData)
		{
			// Example: a standard asset with no readable .met returns false, and its cached source
			// file is deleted so meta and data are downloaded afresh.
			bool returnValue = false;

			// handle primed assets first
			if (assetData.CacheType == Enum_AssetCacheType.Standard)
			{
				string strPathRemain = Manager_Assets.PathBase + PathMeta + assetData.GetAssetID.ToString("N");
				string strPathSource = Manager_Assets.PathBase + PathCache + assetData.GetAssetID.ToString("N") + assetData.GetExtention;
				if (File.Exists(strPathRemain + ".met"))
				{
					returnValue = Reader_Meta.Read_Meta(strPathRemain + ".met", assetData);
				}
				if (returnValue == false && File.Exists(strPathSource))
				{
					File.Delete(strPathSource);
				}
			}
			else
			{
				// Default and preview assets have no meta file: they take the current time and the
				// type's current format version and return true, so GetAsset checks only the
				// source file.
				assetData.GetAccessTime = GalaxyTimeStamp.Now;
				// user asset, set to current format for transcode on read - ignoring 0 as that means unknown
				switch (assetData.GetAssetType)
				{
					case Enum_AssetType.Texture:
						assetData.GetFileFormatVersion = Asset_Texture.CurrentFormat;
						break;
					case Enum_AssetType.Geometry:
						assetData.GetFileFormatVersion = Asset_Geometry.CurrentFormat;
						break;
					case Enum_AssetType.Model:
						assetData.GetFileFormatVersion = Asset_Model.CurrentFormat;
						break;
					case Enum_AssetType.Font:
						assetData.GetFileFormatVersion = Asset_Font.CurrentFormat;
						break;
					case Enum_AssetType.Shader:
						assetData.GetFileFormatVersion = Asset_Shader.CurrentFormat;
						break;
					case Enum_AssetType.Material:
						assetData.GetFileFormatVersion = Asset_Material.CurrentFormat;
						break;
					case Enum_AssetType.Text:
						assetData.GetFileFormatVersion = Asset_Text.CurrentFormat;
						break;
					case Enum_AssetType.Animation:
						assetData.GetFileFormatVersion = Asset_Animation.CurrentFormat;
						break;
					case Enum_AssetType.Landmark:
						assetData.GetFileFormatVersion = Asset_Landmark.CurrentFormat;
						break;
					case Enum_AssetType.AvatarSkin:
						assetData.GetFileFormatVersion = Asset_AvatarSkin.CurrentFormat;
						break;
					case Enum_AssetType.ClothingHead:
					case Enum_AssetType.ClothingUpper:
					case Enum_AssetType.ClothingLower:
					case Enum_AssetType.ClothingEye:
						assetData.GetFileFormatVersion = Asset_Clothing.CurrentFormat;
						break;
					default:
						// An asset type without a case throws rather than leaving the format
						// version unset.
						throw new Exception("Asset manager tried to set default meta data for an unhandled asset type");
				}

				returnValue = true;
			}

			return returnValue;
		}

		/// <summary>
		/// With the flag set, the Cache, Meta and Temp folders are removed entirely, downloads
		/// included; otherwise only import leftovers in Temp are removed. Data is never touched.
		/// </summary>
		internal override void ManagerShutdown()
		{
			if (ClearCacheOnShutdown)
			{
				string strPathToClean = Manager_Assets.PathBase + PathCache;
				string strPathToMeta = Manager_Assets.PathBase + PathMeta;
				string strPathToTemp = Manager_Assets.PathBase + PathTemp;

				if (Directory.Exists(strPathToClean)) { Directory.Delete(strPathToClean, true); }
				if (Directory.Exists(strPathToMeta)) { Directory.Delete(strPathToMeta, true); }
				if (Directory.Exists(strPathToTemp)) { Directory.Delete(strPathToTemp, true); }
			}
			else
			{
				CleanImportDirectory();
			}
		}

		#endregion Asset IO

		#region Login DRS Events

		/// <summary>
		/// Runs once for each prefetch; an asset that arrives in any state other than Loaded counts
		/// as failed, and at zero one success or failure is reported to the gatekeeper.
		/// </summary>
		private void LoginDRS_DefaultAssetLoaded(BaseTaskEventArgs e)
		{
			IAssetBase asset = e.RequestObject as IAssetBase;

			DefaultAssetsWaiting--;

			if (asset.GetState != Enum_AssetState.Loaded)
			{
				DefaultAssetsFailed++;
			}

			if (DefaultAssetsWaiting == 0)
			{
				bool success = DefaultAssetsFailed == 0;

				Manager.Gatekeeper.UniverseDRS_TaskComplete(success, success ? string.Empty : "Default assets missing. Please reinstall");
			}
		}

		#endregion Login DRS Events

		#region Debug

		/// <summary>
		/// Prints an Info line to chat; used by the asset report.
		/// </summary>
		private static void TempDebug(string strMessage)
		{
			Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Info, strMessage);
		}

		/// <summary>
		/// Handler for the "asset report" chat command; its arguments are ignored. Per-channel
		/// counts come from StatsCount, raised for each successful data response.
		/// </summary>
		private void Console_PrintReport(string[] cmd)
		{
			TempDebug("There are " + AssetDownloads.Count.ToString() + " downloads pending");
			TempDebug("There are " + AssetUploads.Count.ToString() + " uploads pending");
			TempDebug("There are " + Channels_Open.ToString() + " open channels");
			TempDebug("There are " + Channels_InUse.ToString() + " channels in use");
			TempDebug("There are " + Channels_InError.ToString() + " channels with errors");
			TempDebug("There are " + NetworkQueue.Count.ToString() + " packets queued");

			foreach (KeyValuePair<Guid, AssetChannel> asset in AssetChannels)
			{
				TempDebug("Channel " + asset.Value.ChannelNumber.ToString() + " downloaded " + asset.Value.StatsCount.ToString() + " Items");
			}

			SaveLog();
		}

		#endregion Debug

		#region Statics

		/// <summary>
		/// generates system path for any asset
		/// </summary>
		/// <param name="AssetID"></param>
		/// <param name="DefaultAsset"></param>
		/// <param name="AssetType"></param>
		/// <returns></returns>
		private static string GetAbsoluteFilePath(Guid AssetID, bool DefaultAsset, Enum_AssetType AssetType)
		{
			// Example: for a texture, true gives PathBase + Data + the 32-digit ID + the texture
			// extension, and false gives the same path under Cache.
			if (DefaultAsset)
			{
				return Manager_Assets.PathBase + Manager_Assets.PathData + AssetID.ToString("N") + Utils_Assets.GetExtension(AssetType);
			}
			else
			{
				return Manager_Assets.PathBase + Manager_Assets.PathCache + AssetID.ToString("N") + Utils_Assets.GetExtension(AssetType);
			}
		}

		// clean up leftovers of imports in the temp folder
		private static void CleanImportDirectory()
		{
			// Removes only subfolders of Temp named "Bakes" or exactly 32 characters long, the
			// length of the ToString("N") IDs used for asset paths here; files and other folders
			// stay.
			string tmpPath = Manager_Assets.PathBase + PathTemp;

			// do nothing if no temp folder exists
			if (!Directory.Exists(tmpPath)) { return; }

			// check for internal file versions of directory
			foreach (string directory in Directory.GetDirectories(tmpPath))
			{
				var dir = Path.GetFileName(directory);
				if (dir.Length == 32 || dir == "Bakes")
				{
					Directory.Delete(directory, true);
				}
			}
		}

		#endregion Statics
	}
	#endregion
}
