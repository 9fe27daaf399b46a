/*
 * Routes universe-service packets to their handlers and sends star system and planet search
 * requests to the server. A star system request stores a callback under the requested planet's
 * Guid, and the response's RequestID is used to fire that callback. Planet search results are not
 * matched to callbacks; they are queued for the task queue's loop update. DisplayPlanetInfo chains
 * the two steps: it requests the star system, then either opens a teleport preview for the
 * matching planet or shows a notification.
 */
using System;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Network;
using Galaxy.Viewer.TaskQueue;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Gatekeeper;


namespace Galaxy.Viewer.Universe
{
    internal class Manager_Universe : ManagerBase
    {
        private readonly PEncoder_Universe PacketEncoder;

        /// <summary>
        /// Callbacks are keyed by the planet Guid given to GetStarSystemByPlanet, so a response
        /// only reaches its callback if its RequestID carries that same Guid.
        /// </summary>
        private readonly Controller_Callbacks Callbacks;


        internal Manager_Universe()
        {
            PacketEncoder = new PEncoder_Universe();
            Callbacks = new Controller_Callbacks();
        }

        internal override void Initialize()
        {
            // Packets for this service reach Handle_UniversePacket only after this subscription,
            // so Initialize has to run before any request is sent.
            Manager.Network.Subscribe_UniversePackets(Enum_Service.UniverseData, Handle_UniversePacket);
        }

        private void Handle_UniversePacket(NetworkPacket packet)
        {
            switch ((Enum_PackUniverse)packet.PacketType)
            {
                case Enum_PackUniverse.S2C_SolarSystemResponse: { Network_StarSystemMeta(packet); break; }
                case Enum_PackUniverse.S2C_PlanetSearchResponse: { Network_PlanetSearch(packet); break; }
                // Any other packet type on this service throws, so each new response type needs
                // its own case here.
                default: { throw new Exception("Universe Manager received unidentified message type: " + packet.PacketType); }
            }
        }
        #region Handle packet from server


        private void Network_StarSystemMeta(NetworkPacket packet)
        {
            NetResponse_SolarSystem pNetSolar = PacketEncoder.ReadResponse(packet);
            Callbacks.TriggerCallbacks(pNetSolar.RequestID, pNetSolar);
        }
        #endregion



        private void Network_PlanetSearch(NetworkPacket packet)
        {
            NetResponse_PlanetSearch results = PacketEncoder.ReadResponse_PlanetSearch(packet);
            // Results are not handled inline; Manager.Search.Results_Planets runs later, from the
            // task queue's loop update.
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Manager.Search.Results_Planets, results));
        }


        #region Outgoing calls


        internal void GetStarSystemByPlanet(Guid targetPlanet, TaskQueueDelegate callback)
        {
            // The callback is stored before the request goes out, so it is already registered when
            // the response arrives.
            Callbacks.StoreCallback(targetPlanet, callback);

            //Request solar system
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.UniverseData, (byte)Enum_PackUniverse.Request_StarSystem, new NetRequest_Generic(targetPlanet)));
        }
        

        internal void Search_Planet(string term)
        {
            // Only the first page is requested: results 0 to 49 for the term.
            NetRequest_GenericSearch sRequest = new NetRequest_GenericSearch()
            {
                SearchTerm = term,
                PageStart = 0,
                PageLength = 50
            };

            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_GenericSearch(Enum_Service.UniverseData, (byte)Enum_PackUniverse.Reqest_PlanetSearch, sRequest));
        }
        #endregion


        #region Planet Teleport Preview Resource and Async callbacks


        internal void DisplayPlanetInfo(Guid planetID)
        {
            // OpenTeleportPreview runs when the star system response for this planet comes back
            // through Callbacks.
            GetStarSystemByPlanet(planetID, OpenTeleportPreview);
        }


        private void OpenTeleportPreview(BaseTaskEventArgs e)
        {
            NetResponse_SolarSystem starSystem = e.RequestObject as NetResponse_SolarSystem;

            // The form opens only when the star exists and a planet in the response has a PlanetID
            // equal to RequestID, which is the requested planet. Every other case falls through to
            // the notification below.
            if (starSystem.StarData.Exists)
            {
                foreach (var pData in starSystem.PlanetData)
                {
                    if (starSystem.RequestID == pData.PlanetID)
                    {
                        Manager.GUI.Form_Open(new Form_TeleportPreview(pData));
                        return;
                    }
                }
            }

            //Failure to open form!
            Manager.GUI.PopNotes.Create("Unable to locate the requested planet info", UIGlobals.UITheme.ClipManager.ico_lrg_global);
        }
        #endregion
    }
}
