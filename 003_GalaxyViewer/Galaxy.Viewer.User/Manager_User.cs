/*
 * Holds the logged-in account and a cache of user data, and turns network requests and replies
 * into callbacks queued on the loop update. RequestUserInfo answers cached IDs at once through the
 * task queue. For unknown IDs it records the ID and callback and queues at most one
 * MainUpdate_Run, which sends all waiting IDs in one resolve request. Replies arrive through
 * Handle_UniversePacket; AddUser caches each resolved user, fires its stored callbacks and drops
 * it from the waiting list. Profile requests, profile edits with optional thumbnail generation,
 * search and admin status requests follow a send-then-handle-reply pattern.
 */
using System;
using Microsoft.Xna.Framework;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Viewer.Chat;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.TaskQueue;
using System.Collections.Generic;

namespace Galaxy.Viewer.User
{
    internal class Manager_User : ManagerBase
    {

        #region [ Fields ]

        /// <summary>
        /// Single account object updated in place. Its Name must already be set before
        /// SetUserAccount, which copies it into the cache entry.
        /// </summary>
        internal UserAccount GetUserAccount;

        /// <summary>
        /// Resolved users by ID. AddUser keeps the first entry for an ID and ignores later ones, so
        /// repeat replies do not refresh cached data.
        /// </summary>
        private readonly Dictionary<Guid, Net_UserData> UserInfoCache;
        /// <summary>
        /// Separate callback stores for resolve replies and profile replies, both keyed by user ID.
        /// Controller_Callbacks runs the callbacks from the loop update queue rather than on the
        /// calling thread.
        /// </summary>
        private readonly Controller_Callbacks Cont_UserInfoCallbacks;
        private readonly Controller_Callbacks Cont_ProfileCallbacks;

        /// <summary>
        /// Pending profile edit and its result callback. A new UpdateProfile call replaces both,
        /// and both result paths read them.
        /// </summary>
        private NetRequest_ProfileUpdate ProfileUpdate;
        private const int ThumbSize = 32;
        private Delegate_GenericCallbackBool Callback_ProfileEditResult;

        /// <summary>
        /// IDs requested but not yet resolved. This list and UpdateTaskSet are read and written
        /// only under Lock_Job.
        /// </summary>
        private readonly List<Guid> ListWaiting;
        private readonly object Lock_Job;
        private readonly PEncoder_Users PacketEncoder;
        /// <summary>
        /// True while a MainUpdate_Run is queued but has not yet run, so any requests made in
        /// between share one resolve packet.
        /// </summary>
        private bool UpdateTaskSet;

        #endregion

        #region [ Constructor ]

        internal Manager_User()
        {
            UserInfoCache = new Dictionary<Guid, Net_UserData>();
            Cont_UserInfoCallbacks = new Controller_Callbacks();
            Cont_ProfileCallbacks = new Controller_Callbacks();
            ListWaiting = new List<Guid>();

            GetUserAccount = new UserAccount();
            PacketEncoder = new PEncoder_Users();

            Lock_Job = new object();
        }

        #endregion

        #region [ Initialize ]

        /// <summary>
        /// Registers Handle_UniversePacket for Users service packets, plus two console commands
        /// that request admin status.
        /// </summary>
        internal override void Initialize()
        {

            // Subscribe to broadcast packets
            Manager.Network.Subscribe_UniversePackets(Enum_Service.Users, Handle_UniversePacket);

            // Register chat commands
            Manager.Chat.Command_Add("request universe admin status", Console_RequestUniverseAdmin);
            Manager.Chat.Command_Add("request planet admin status", Console_RequestPlanetAdmin);
        }

        #endregion

        #region [ Public Methods ]

        // When account is logged in, cache our name and level
        internal void SetUserAccount(Guid userID, Guid sToken, Enum_UserLevel enUserLevel, Guid thumbAssetID)
        {
            // Both admin tokens are cleared on each login, so admin status must be requested again
            // through the console commands.
            GetUserAccount.UserID = userID;
            GetUserAccount.UserLevel = enUserLevel;
            GetUserAccount.ThumbID = thumbAssetID;
            GetUserAccount.SecToken_Network = sToken;
            GetUserAccount.SecToken_UniAdmin = Guid.Empty;
            GetUserAccount.SecToken_PlanetAdmin = Guid.Empty;

            // The user's own account is cached like any other user, so RequestUserInfo for this ID
            // is answered from the cache; if the ID was already cached, AddUser keeps the older
            // entry.
            Net_UserData user = new Net_UserData(userID)
            {
                UserName = GetUserAccount.Name,
                ImgThumbID = thumbAssetID,
            };
            AddUser(user);
        }

        /// <summary>
        /// Caches a user once and wakes any waiting callers. Example: RequestUserInfo(A) stored a
        /// callback and put A in ListWaiting; when a resolve reply carries A, this adds A to the
        /// cache, queues the callback with A's data and removes A from the list. A later reply for
        /// A does nothing.
        /// </summary>
        private void AddUser(Net_UserData userInfo)
        {
            if (!UserInfoCache.ContainsKey(userInfo.UserID))
            {
                UserInfoCache.Add(userInfo.UserID, userInfo);

                // Send user a callback if waiting on this information
                Cont_UserInfoCallbacks.TriggerCallbacks(userInfo.UserID, userInfo);

                // Remove from resolve list
                lock (Lock_Job)
                {
                    if (ListWaiting.Contains(userInfo.UserID))
                    {
                        ListWaiting.Remove(userInfo.UserID);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on packet type. Any type outside the six handled here throws, so each new
        /// Users reply type needs its own case.
        /// </summary>
        private void Handle_UniversePacket(NetworkPacket packet)
        {

            // Handle incoming packet based on packet type
            switch ((Enum_PackUsers)packet.PacketType)
            {

                case Enum_PackUsers.ResolutionResponse:
                    Network_ResolutionResponse(packet);
                    break;

                case Enum_PackUsers.UserProfileResponse:
                    Network_UserProfileResponse(packet);
                    break;

                case Enum_PackUsers.UpdateProfileResponse:
                    Network_UpdateProfile(packet);
                    break;

                case Enum_PackUsers.UserSearchResponse:
                    Network_UserSearchResponse(packet);
                    break;

                case Enum_PackUsers.UniverseAdminResponse:
                    Network_UniverseAdminStatus(packet);
                    break;

                case Enum_PackUsers.PlanetAdminResponse:
                    Network_PlanetAdminStatus(packet);
                    break;
                    
                default:
                    throw new Exception("User Manager received unidentified message type: " + packet.PacketType.ToString());
                    
            }
        }

        #endregion

        #region [ Network Events ]

        /// <summary>
        /// Each returned user goes through AddUser. IDs missing from the reply stay in ListWaiting
        /// and are sent again with the next batch.
        /// </summary>
        private void Network_ResolutionResponse(NetworkPacket packet)
        {
            NetResponse_UserResolveIDs response = PacketEncoder.ReadResponse_UserResolveIDs(packet);

            // Add missed user requests
            foreach (Net_UserData userInfo in response.Results)
            {
                AddUser(userInfo);
            }
        }

        /// <summary>
        /// Callbacks stored by RequestUserProfile for this user ID receive the profile through the
        /// loop queue.
        /// </summary>
        private void Network_UserProfileResponse(NetworkPacket packet)
        {
            // Broadcast profile info to waiting callbacks
            Net_UserProfile userProfile = PacketEncoder.ReadResponse_UserProfile(packet);
            Cont_ProfileCallbacks.TriggerCallbacks(userProfile.UserID, userProfile);
        }

        private void Network_UpdateProfile(NetworkPacket packet)
        {
            NetResponse_Generic response = PacketEncoder.ReadResponse_Generic(packet);

            // Any result code other than Success counts as failure; the callback receives
            // Guid.Empty as its ID along with the flag.
            bool success = response.ResultCode == Enum_NetworkResponse.Success;
            string popTitle = success ? "Update Profile Complete!" : "Update Profile Failed!";
            Manager.GUI.PopNotes.Create(popTitle, Galaxy.Viewer.GUI.UIGlobals.UITheme.ClipManager.ico_lrg_profile);

            Callback_ProfileEditResult?.Invoke(Guid.Empty, success);
        }

        private void Network_UserSearchResponse(NetworkPacket packet)
        {
            // Queue on main thread to protect delegate events
            NetResponse_UserSearch response = PacketEncoder.ReadResponse_UserSearch(packet);
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Manager.Search.Results_People, response));
        }

        #endregion

        #region [ Event Methods ]

        /// <summary>
        /// Runs on the loop update after RequestUserInfo has queued it. UpdateTaskSet is cleared
        /// first so a later request can queue a new batch. The request copies all of ListWaiting,
        /// including IDs sent earlier and still unanswered; if the list is empty, an empty array is
        /// sent.
        /// </summary>
        private void MainUpdate_Run(BaseTaskEventArgs e)
        {

            // Send out resolve request
            lock (Lock_Job)
            {
                // Reset update task in event of new resolve requests
                UpdateTaskSet = false;

                NetRequest_UserResolveIDs request = new NetRequest_UserResolveIDs
                {
                    Request = new Guid[ListWaiting.Count]
                };
                for (int i = 0; i < ListWaiting.Count; i++)
                {
                    request.Request[i] = ListWaiting[i];
                }
                Manager.Network.Universe_Send(PacketEncoder.BuildRequest_UserResolveIDs(request));
            }
        }

        #endregion

        #region [ Public Methods ]

        internal void RequestUserInfo(Guid userID, TaskQueueDelegate callBack)
        {
            RequestUserInfo(userID, callBack, null);
        }

        /// <summary>
        /// A cached ID gets its callback queued on the loop update with the cached data as
        /// RequestObject, so the callback never runs inside this call. An uncached ID with a null
        /// callback is still added to the batch, which fills the cache without notifying anyone.
        /// </summary>
        internal void RequestUserInfo(Guid userID, TaskQueueDelegate callBack, object passBack)
        {
            // Check if we already have the user info, return if so
            if (UserInfoCache.ContainsKey(userID))
            {
                BaseTaskEventArgs args = new BaseTaskEventArgs
                {
                    TaskID = userID,
                    PassObject = passBack,
                    RequestObject = UserInfoCache[userID],
                };
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(callBack, args));
            }
            else
            {

                // Send off resolve request to the universe
                lock (Lock_Job)
                {
                    // Add to waiting list
                    if (!ListWaiting.Contains(userID))
                    {
                        // Repeated requests for one ID send it once, but StoreCallback is still
                        // called for each request.
                        ListWaiting.Add(userID);
                    }

                    // Store our callback when the data is available
                    if (!(callBack is null))
                    {
                        Cont_UserInfoCallbacks.StoreCallback(userID, callBack, passBack);
                    }

                    // Trigger an update event to send resolve request
                    if (!UpdateTaskSet)
                    {
                        // Set awake state to update
                        UpdateTaskSet = true;
                        // Example: requests for A, B and A again, all made before the queued task
                        // runs, produce one MainUpdate_Run and a request holding A and B.
                        Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(MainUpdate_Run));
                    }
                }
            }
        }

        /// <summary>
        /// The callback is stored before the request is sent, so it is registered before any reply
        /// can be handled.
        /// </summary>
        internal void RequestUserProfile(Guid userID, TaskQueueDelegate callBack)
        {

            // Store our callback when the data is available
            Cont_ProfileCallbacks.StoreCallback(userID, callBack, null);

            // Send off request
            NetRequest_Generic request = new NetRequest_Generic(userID);
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.Users, (byte)Enum_PackUsers.UserProfileRequest, request));
        }

        /// <summary>
        /// With no new image, the request is sent at once with the current thumbnail ID; with a new
        /// image, sending waits for OnThumbGenerated.
        /// </summary>
        internal void UpdateProfile(string aboutText, Guid imageID, bool imageChanged, Asset_Texture texProfile, Delegate_GenericCallbackBool callback)
        {

            // Set our callback and request object
            Callback_ProfileEditResult = callback;
            ProfileUpdate = new NetRequest_ProfileUpdate
            {
                AboutText = aboutText,
                ImgAssetID = imageID,
                ImgThumbID = GetUserAccount.ThumbID,
            };

            if (imageChanged)
            {
                // Request that we generate thumbnail first
                ThumbnailGenerator generator = new ThumbnailGenerator(ThumbSize);
                // texProfile is read only in this branch, so it may be null when imageChanged is
                // false.
                generator.GenerateSafe(imageID, texProfile.GetTexture, OnThumbGenerated);
            }
            else
            {
                // Send profile update request
                Manager.Network.Universe_Send(PacketEncoder.BuildRequest_UpdateProfile(ProfileUpdate));
            }
        }

        /// <summary>
        /// An empty FinalAssetID is treated as failure: nothing is sent and the callback reports
        /// false. On success the new thumbnail ID is written into both the pending request and the
        /// local account before sending. The generator is disposed on both paths.
        /// </summary>
        private void OnThumbGenerated(BaseTaskEventArgs e)
        {
            ThumbnailGenerator generator = e.RequestObject as ThumbnailGenerator;
            if (generator.FinalAssetID != Guid.Empty)
            {
                // Set thumb into update
                ProfileUpdate.ImgThumbID = generator.FinalAssetID;
                GetUserAccount.ThumbID = generator.FinalAssetID;

                // Send profile update request
                Manager.Network.Universe_Send(PacketEncoder.BuildRequest_UpdateProfile(ProfileUpdate));
            }
            else
            {
                Manager.GUI.PopNotes.Create("Error generating thumbnail image", Galaxy.Viewer.GUI.UIGlobals.UITheme.ClipManager.ico_lrg_profile);
                Callback_ProfileEditResult?.Invoke(Guid.Empty, false);
            }
            generator.Dispose();
        }

        internal void Search_Users(string term)
        {
            // PageStart 0 and PageLength 50 ask only for the first page of matches; the reply is
            // handled by Network_UserSearchResponse.
            NetRequest_GenericSearch request = new NetRequest_GenericSearch
            {
                SearchTerm = term,
                PageStart = 0,
                PageLength = 50
            };
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_GenericSearch(Enum_Service.Users, (byte)Enum_PackUsers.UserSearchRequest, request));
        }

        #endregion

        #region [ Console Methods ]

        private void Console_RequestUniverseAdmin(string[] cmd)
        {
            // The universe admin request carries Guid.Empty as its ID, while the planet request
            // carries the current planet ID.
            NetRequest_Generic request = new NetRequest_Generic(Guid.Empty);
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.Users, (byte)Enum_PackUsers.UniverseAdminRequest, request));
        }

        private void Console_RequestPlanetAdmin(string[] cmd)
        {
            NetRequest_Generic request = new NetRequest_Generic(Manager.Scene.CurrentPlanetID);
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.Users, (byte)Enum_PackUsers.PlanetAdminRequest, request));
        }

        /// <summary>
        /// On success the reply's GenericID becomes the universe admin token. Any other result
        /// clears the token, so a failed request also removes status held before.
        /// </summary>
        private void Network_UniverseAdminStatus(NetworkPacket packet)
        {
            // Check failure case
            NetResponse_Generic response = PacketEncoder.ReadResponse_Generic(packet);
            string msg;

            if (response.ResultCode == Enum_NetworkResponse.Success)
            {
                GetUserAccount.SecToken_UniAdmin = response.GenericID;
                msg = "Granted Universe Admin Status!";

                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Info, msg);
                Manager.GUI.PopNotes.Create(msg, GUI.UIGlobals.UITheme.ClipManager.ico_lrg_debug);
            }
            else
            {
                GetUserAccount.SecToken_UniAdmin = Guid.Empty;
                msg = "Failed to obtain universe admin status! " + response.ResultCode.ToString();

                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Error, msg);
                Manager.GUI.PopNotes.Create(msg, GUI.UIGlobals.UITheme.ClipManager.ico_lrg_debug);
            }
        }

        /// <summary>
        /// Handles the planet admin token the same way as the universe token: it is stored on
        /// success and cleared on any failure.
        /// </summary>
        private void Network_PlanetAdminStatus(NetworkPacket packet)
        {
            // Check failure case
            NetResponse_Generic response = PacketEncoder.ReadResponse_Generic(packet);
            string msg;

            if (response.ResultCode == Enum_NetworkResponse.Success)
            {
                GetUserAccount.SecToken_PlanetAdmin = response.GenericID;
                msg = "Granted Planet Admin Status!";

                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Info, msg);
                Manager.GUI.PopNotes.Create(msg, GUI.UIGlobals.UITheme.ClipManager.ico_lrg_global);
            }
            else
            {
                GetUserAccount.SecToken_PlanetAdmin = Guid.Empty;
                msg = "Failed to obtain planet admin status! " + response.ResultCode.ToString();

                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Error, msg);
                Manager.GUI.PopNotes.Create(msg, GUI.UIGlobals.UITheme.ClipManager.ico_lrg_debug);
            }
        }

        #endregion
    }

    /// <summary>
    /// Plain data holder for the logged-in account. SetUserAccount fills most fields and clears
    /// both admin tokens, which the admin status replies then set.
    /// </summary>
    internal class UserAccount
    {
        internal string Name;
        internal string Password;
        internal Guid UserID;
        internal Enum_UserLevel UserLevel;
        internal Guid ThumbID;
        internal Guid SecToken_Network;
        internal Guid SecToken_UniAdmin;
        internal Guid SecToken_PlanetAdmin;
    }
}
