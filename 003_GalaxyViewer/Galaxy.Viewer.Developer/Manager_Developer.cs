/*
 * Gathers developer statistics (frame rate, memory, network traffic, avatar and per-planet terrain
 * figures) into named groups of label/value entries and draws the selected group as an overlay.
 * The constructor registers every entry through AddStat with layout suspended, because measuring
 * text needs the font that only GUIThemeLoaded supplies; that call then lays out headings first
 * and entries second. Frame and per-second callbacks refresh values, mostly only for the group on
 * screen. Network counters arrive through NetworkStatsIn/Out under a lock and are rolled into
 * totals each second. SelectSection switches or hides groups, and DrawStats draws nothing while
 * SelectedIndex is -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Chat;

using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Developer
{
    /// <summary>
    /// Keeps direct references to each StatEntry in fields so the update loops can write values
    /// without looking entries up by group and name.
    /// </summary>
    internal class Manager_Developer : ManagerBase
    {
        //==================================================
        // Constructors
        //==================================================

        internal Manager_Developer()
        {
            // Create collection
            this.Statistics = new Dictionary<string, StatGroup>();

            // Set Draw Position Start
            this.SuspendLayout = true;
            // Starts hidden at -1, which both DrawStats and the per-second loop treat as nothing
            // shown; layout stays suspended because DebugFont is still null at this point.
            this.SelectedIndex = -1;
            // Position of the "Ctrl+D+Num" hint line drawn above the group headings.
            this.CtrLabelPos = new Vector2(20, 80);
            this.SelectedPlanetIndex = -1;
            // Starting above the threshold of 20 makes the first per-second tick with the General
            // group shown read memory at once instead of after 21 seconds.
            this.MemoryUpdateCounter = 50;
            // Black at 20% alpha, used for the panel behind the selected group.
            this.DrawBGColor = new Color(Color.Black, 0.2f);

            // Create Frame Rate Array
            FPS_Samples = new int[FPS_SampleTotal];

            // Frame Rate
            Stat_FPS = AddStat("General", "Frame Rate");
            // Groups are numbered in the dictionary's enumeration order; SelectSection and
            // DrawStats use the same order through ElementAt, so the on-screen numbers and
            // SelectedIndex line up.
            Stat_Memory = AddStat("General", "Allocated Process Memory");

            // Network
            Stat_BytesIn = AddStat("Network", "Bytes In");
            Stat_BytesOut = AddStat("Network", "Bytes Out");
            Stat_PacketsIn = AddStat("Network", "Packets In");
            Stat_PacketsOut = AddStat("Network", "Packets Out");
            Stat_TotBytesIn = AddStat("Network", "Total Bytes In");
            Stat_TotBytesOut = AddStat("Network", "Total Bytes Out");
            Stat_TotPacketsIn = AddStat("Network", "Total Packets In");
            Stat_TotPacketsOut = AddStat("Network", "Total Packets Out");

            // Avatar
            Stat_AvatarAnim = AddStat("Avatar", "Player Animation Count");
            Stat_FlyMultiplyer = AddStat("Avatar", "Fly Multiplier");
            // Formatted with grouping and one decimal, e.g. 1234 becomes "1,234.0";
            // OnSettingsChanged reapplies the same format.
            Stat_FlyMultiplyer.StatValue = Manager.Settings.Set_General.CameraFlySpeedPerSecond.ToString("#,##0.0");

            // Terrain
            Stat_LandPlanetSelected = AddStat("Terrain", "Selected Globe");
            Stat_QuadRendered = AddStat("Terrain", "Mesh Rendered");
            Stat_LandTrisRendered = AddStat("Terrain", "Tris Rendered");
            Stat_QuadMeshCreated = AddStat("Terrain", "Mesh Created");
            Stat_QuadMeshDestroyed = AddStat("Terrain", "Mesh Destroyed");
            Stat_LandNodeCount = AddStat("Terrain", "Quad Node Count");
            Stat_LandLowestLevel = AddStat("Terrain", "Lowest Level");
            Stat_LandMeshWidth = AddStat("Terrain", "Level Width");
            Stat_LandVertexDistance = AddStat("Terrain", "Vertex Distance");
            Stat_LandMin = AddStat("Terrain", "Height Min");
            Stat_LandMax = AddStat("Terrain", "Height Max");
            // Keyed by planet Guid; entries are only created by Planet_AddStatObject.
            this.PlanetStats = new Dictionary<System.Guid, PlanetStats>();

            // Serialises the network callbacks against the per-second roll-up that reads and
            // clears the same counters.
            this.Lock_NetStats = new object();

            // Subscribe Updates
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.Frame, Enum_UpdateEventSort.DevStats, new Delegate_UpdateCommon(this.LoopUpdate_Frame));
            // The frame callback samples frame time and per-frame render counts; the second
            // callback publishes the slower values.
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.TimeSecond, Enum_UpdateEventSort.DevStats, new Delegate_UpdateCommon(this.LoopUpdate_Second));
            Manager.Settings.Event_SettingsChanged += this.OnSettingsChanged;
        }


        internal override void Initialize()
        {
            // 'stats report' dumps the current planet's quad widths to a log, and 'build avatar'
            // runs the avatar importer twice.
            Manager.Chat.Command_Add("stats report", this.Console_PrintReport);
            Manager.Chat.Command_Add("build avatar", this.Console_BuildAvatar);
        }


        //==================================================
        // Events
        //==================================================

        private void OnSettingsChanged()
        {
            // Keeps the displayed value in step with the setting, using the same format as the
            // constructor.
            Stat_FlyMultiplyer.StatValue = Manager.Settings.Set_General.CameraFlySpeedPerSecond.ToString("#,##0.0");
        }


        //==================================================
        // Methods
        //==================================================

        /// <summary>
        /// Call when the GUI theme has been loaded
        /// </summary>
        internal void GUIThemeLoaded()
        {
            // Cleared first so AddStat calls made after this point lay themselves out immediately.
            this.SuspendLayout = false;

            // Get Font
            this.DebugFont = Galaxy.Viewer.GUI.UIGlobals.UITheme.Font_Small.GetFont;

            // Update All Stat Group Headings
            this.UpdateGroupHeadings();

            // Update All the Stat Groups
            foreach (string key in Statistics.Keys)
            {
                // Must follow UpdateGroupHeadings, because UpdateStatGroup copies each group's
                // DrawIndex into its entries' StatGroupIndex.
                this.UpdateStatGroup(key);
            }
        }


        //==================================================
        // Stat Updates
        //==================================================

        private void LoopUpdate_Frame(GameTime gameTime)
        {
            // Frame duration in 100 ns ticks; at 60 FPS this is about 166,666.
            int sample = (int)gameTime.ElapsedGameTime.Ticks;

            // Store Sample
            FPS_Samples[FPS_SampleIndex++] = sample;

            // Calculate Frame Rate When Samples Are Full
            if (FPS_SampleIndex == FPS_SampleTotal)
            {
                this.FPS_FrameRate = 0;
                // Accumulates the 200 samples into the float field before averaging.
                for (int i = 0; i < this.FPS_Samples.Length; i++) { this.FPS_FrameRate += FPS_Samples[i]; }

                // Average ticks per frame turned into frames per second: 200 samples totalling
                // 33,333,200 average 166,666, and 10,000,000 / 166,666 is about 60.
                this.FPS_FrameRate = (TimeSpan.TicksPerSecond / (this.FPS_FrameRate / FPS_SampleTotal));
                // The rate is recalculated only once every 200 frames.
                this.FPS_SampleIndex = 0;

                // Update Animation Count
                if (SelectedIndex == this.Stat_AvatarAnim.StatGroupIndex)
                {
                    // Refreshed only while the Avatar group is shown, and only on the same
                    // 200-frame cadence.
                    this.Stat_AvatarAnim.StatValue = (Manager.Avatar.PlayerAvatar.mAnimation.RunningAnimCount).ToString();
                }
            }

            // Update Selected Planet Stats
            if (this.SelectedPlanetIndex > -1)
            {
                // Publishes the meshes counted since the previous frame and then zeroes the
                // counter, so the figure is per frame; SelectedPlanetID must be a registered key
                // or the lookup throws.
                this.Stat_QuadRendered.StatValue = this.PlanetStats[SelectedPlanetID].NumberOfQuadMeshesRendered.ToString("#,##0");
                // Triangles = indices per quad mesh × meshes rendered / 3; e.g. 384 indices × 50
                // meshes / 3 = 6,400.
                this.Stat_LandTrisRendered.StatValue = ((QuadStitching.IndexCount() * this.PlanetStats[SelectedPlanetID].NumberOfQuadMeshesRendered) / 3).ToString("#,##0");
                this.PlanetStats[SelectedPlanetID].NumberOfQuadMeshesRendered = 0;
            }
        }

        private void LoopUpdate_Second(GameTime gameTime)
        {
            // StatGroupIndex is the zero-based group position, so frame rate and memory update
            // only while the General group is selected.
            if (SelectedIndex == Stat_FPS.StatGroupIndex)
            {
                // Set Frame Rate
                this.Stat_FPS.StatValue = this.FPS_FrameRate.ToString("#,##0") + " FPS";

                // Update Memory Use
                this.MemoryUpdateCounter = this.MemoryUpdateCounter + 1;
                // The counter runs from 1 to 21 before reading, so memory is sampled every 21st
                // second while General is shown.
                if (this.MemoryUpdateCounter > 20)
                {
                    Process th = Process.GetCurrentProcess();
                    // Private bytes of this process, converted to megabytes and shown with one
                    // decimal.
                    this.Stat_Memory.StatValue = Galaxy.Common.Utils.GalaxyMathHelper.ConvertBytesToMegabytes(th.PrivateMemorySize64).ToString("#,##0.0") + " MB";
                    this.MemoryUpdateCounter = 0;
                }
            }


            // Publishing, totalling and zeroing happen in one locked block, so no packet counted
            // by NetworkStatsIn/Out falls between the read and the reset.
            lock (this.Lock_NetStats)
            {
                // The per-second figures are written whenever any group is shown, not only the
                // Network group.
                if (SelectedIndex > -1)
                {
                    // Set Second Values
                    Stat_BytesIn.StatValue = this.Net_BytesIn.ToString("#,##0");
                    Stat_BytesOut.StatValue = this.Net_BytesOut.ToString("#,##0");
                    Stat_PacketsIn.StatValue = this.Net_PacketsIn.ToString("#,##0");
                    Stat_PacketsOut.StatValue = this.Net_PacketsOut.ToString("#,##0");
                }

                // Update Totals
                this.Net_TotalBytesIn += this.Net_BytesIn;
                this.Net_TotalBytesOut += this.Net_BytesOut;
                this.Net_TotalPacketsIn += this.Net_PacketsIn;
                this.Net_TotalPacketsOut += this.Net_PacketsOut;

                // Clear Values
                this.Net_BytesIn = 0;
                this.Net_BytesOut = 0;
                this.Net_PacketsIn = 0;
                this.Net_PacketsOut = 0;
            }

            if (SelectedIndex > -1)
            {
                // The total entries belong to the Network group, so they are only refreshed while
                // that group is selected.
                if (SelectedIndex == Stat_TotBytesIn.StatGroupIndex)
                {
                    // Set Totals
                    Stat_TotBytesIn.StatValue = this.Net_TotalBytesIn.ToString("#,##0");
                    Stat_TotBytesOut.StatValue = this.Net_TotalBytesOut.ToString("#,##0");
                    Stat_TotPacketsIn.StatValue = this.Net_TotalPacketsIn.ToString("#,##0");
                    Stat_TotPacketsOut.StatValue = this.Net_TotalPacketsOut.ToString("#,##0");
                }
                // Every lookup below needs SelectedPlanetID to be a registered planet.
                if (SelectedIndex == Stat_QuadRendered.StatGroupIndex)
                {
                    // Terrain
                    int lvlLowest = this.PlanetStats[SelectedPlanetID].GetLowestQuadLevel();
                    double lMeshWidth = this.PlanetStats[SelectedPlanetID].GetLowestQuadWidth();
                    this.Stat_LandPlanetSelected.StatValue = this.PlanetStats[SelectedPlanetID].PlanetName + " [Ctrl+D+4 for next]";
                    this.Stat_LandNodeCount.StatValue = this.PlanetStats[SelectedPlanetID].NumberOfQuadNodes.ToString("#,##0");
                    this.Stat_LandLowestLevel.StatValue = lvlLowest.ToString();
                    this.Stat_LandMin.StatValue = this.PlanetStats[SelectedPlanetID].LandHeight_Lowest.ToString("#,##0") + " m";
                    this.Stat_LandMax.StatValue = this.PlanetStats[SelectedPlanetID].LandHeight_Highest.ToString("#,##0") + " m";
                    this.Stat_QuadMeshCreated.StatValue = this.PlanetStats[SelectedPlanetID].QuadMeshCreated.ToString("#,##0");
                    this.Stat_QuadMeshDestroyed.StatValue = this.PlanetStats[SelectedPlanetID].QuadMeshDestroyed.ToString("#,##0");
                    // A zero width means no usable lowest level, so "NaN" is shown instead of
                    // dividing a missing width.
                    if (lMeshWidth > 0.0)
                    {
                        this.Stat_LandMeshWidth.StatValue = lMeshWidth.ToString("#,##0") + " m";
                        // Spacing between vertices is the mesh width divided by the grid size;
                        // e.g. a 1,000 m mesh on a grid of 20 gives 50.00 m.
                        this.Stat_LandVertexDistance.StatValue = (lMeshWidth / QuadMesh.MeshGridSize).ToString("#,##0.00") + " m";
                    }
                    else
                    {
                        this.Stat_LandMeshWidth.StatValue = "NaN";
                        this.Stat_LandVertexDistance.StatValue = "NaN";
                    }
                }
            }
        }




        //- Network

        internal void NetworkStatsIn(int ByteCount)
        {
            // Each call counts one packet plus its bytes toward the current second; the per-second
            // loop clears these counts.
            lock (this.Lock_NetStats)
            {
                this.Net_BytesIn += ByteCount;
                this.Net_PacketsIn++;
            }
        }

        internal void NetworkStatsOut(int ByteCount)
        {
            lock (this.Lock_NetStats)
            {
                this.Net_BytesOut += ByteCount;
                this.Net_PacketsOut++;
            }
        }


        //- Terrain

        internal void Planet_AddStatObject(System.Guid planetID, string planetName)
        {
            // Dictionary.Add throws ArgumentException if the planet ID is already registered.
            this.PlanetStats.Add(planetID, new Viewer.Developer.PlanetStats() { PlanetName = planetName });
        }

        /// <summary>
        /// Call whenever a new Quad Node is Created
        /// </summary>
        internal void Planet_QuadCreated(Guid planetID, int qLevel)
        {
            // Nodes for unregistered planets are silently ignored.
            if (this.PlanetStats.ContainsKey(planetID))
            {
                this.PlanetStats[planetID].NumberOfQuadNodes++;
                // An entry for qLevel must already exist in dQuadStats, or this throws
                // KeyNotFoundException.
                this.PlanetStats[planetID].dQuadStats[qLevel].qNodeCount++;
            }
        }





        /// <summary>
        /// Points terrain stats at the scene's current planet, then toggles the overlay: group 1 if
        /// it is hidden, otherwise SelectSection(0), which sets SelectedIndex to -1.
        /// </summary>
        internal void ShowDebug()
        {
            // Get Planet ID
            this.SelectedPlanetIndex = 0;
            this.SelectedPlanetID = Manager.Scene.CurrentPlanetID;

            if (this.SelectedIndex < 0)
            { this.SelectSection(1); }
            else
            {
                this.SelectSection(0);
            }
        }

        /// <summary>
        /// Creates the group on first use and appends ":" to the label; a duplicate name within one
        /// section throws from Dictionary.Add. The caller keeps the returned entry to set its value
        /// later.
        /// </summary>
        internal StatEntry AddStat(string section, string name)
        {
            StatEntry nStat = new StatEntry(name + ":");

            // Check Section, create if doesn't exist
            if (!this.Statistics.ContainsKey(section))
            {
                // Only X=10 and Y=70 survive; the width and height are replaced by layout.
                this.Statistics.Add(section, new StatGroup(new Rectangle(10, 70, 100, 100)));

                // Update GUI Layout ?
                if (!this.SuspendLayout) { this.UpdateGroupHeadings(); }
            }

            // Add Stat To Section
            this.Statistics[section].StatList.Add(name, nStat);

            // Update GUI Layout ?
            if (!this.SuspendLayout) { this.UpdateStatGroup(section); }

            return nStat;
        }

        /// <summary>
        /// Set Stat Group Draw Positions
        /// </summary>
        private void UpdateGroupHeadings()
        {
                // Headings run left to right at y=102, numbered from 1; e.g. if "1) General"
                // measures 80 px, the next heading starts at x=120.
                int counter = 1;
                int startX = 20;

                foreach (KeyValuePair<string, StatGroup> stat in this.Statistics)
                {
                    stat.Value.DrawIndex  = counter;

                    Vector2 dbgSize = this.DebugFont.MeasureString(counter.ToString() + ") " + stat.Key);

                    // Padd Draw Position
                    stat.Value.DrawPos  = new Vector2(startX, 102);
                    // Adds a 20 px gap after each heading.
                    startX += Convert.ToInt32(dbgSize.X) + 20; // + 20

                    counter++;
                }

                // Update Drawing Area
                foreach (StatGroup stat in this.Statistics.Values)
                {
                    // Every group's background spans all the headings; subtracting 20 drops the
                    // trailing gap.
                    stat.DrawBGDest.Width = startX - 20;
                }
        }

        internal void SelectSection(int selNumber)
        {
            // selNumber is the one-based number typed after Ctrl+D; 0 gives -1, which hides the
            // overlay, and numbers above the group count are ignored.
            int arrayIndex = selNumber - 1;

            // Check if valid
            if (arrayIndex >= Statistics.Count) { return; }  // check if valid

            // Planet Selection Update
            if (arrayIndex == this.Stat_LandPlanetSelected.StatGroupIndex && SelectedIndex == arrayIndex)
            {
                List<Guid> keys = this.PlanetStats.Keys.ToList();

                // Inc Index
                this.SelectedPlanetIndex++;
                if (this.SelectedPlanetIndex >= keys.Count) { this.SelectedPlanetIndex = 0; }
                this.SelectedPlanetID = keys[this.SelectedPlanetIndex];
            }
            else
            {
                // Remove Old Highlight
                if (this.SelectedIndex > -1) { this.Statistics.ElementAt(this.SelectedIndex).Value.DrawHeaderColor = Color.Gray; }

                this.SelectedIndex = arrayIndex;

                // Highlight New
                if (this.SelectedIndex > -1) { this.Statistics.ElementAt(this.SelectedIndex).Value.DrawHeaderColor = Color.LightGreen; }
            }
        }

        /// <summary>
        /// Set Stat Group Draw Positions
        /// </summary>
        private void UpdateStatGroup(string groupName)
        {
                // Entries stack downward from y=110, each row advancing by its text height plus 5.
                float xMaxSize = 0;
                float yDrawPos = 110;

                foreach (StatEntry stat in this.Statistics[groupName].StatList.Values)
                {
                    // Zero-based copy of the group's DrawIndex, compared against SelectedIndex by
                    // the update loops.
                    stat.StatGroupIndex = this.Statistics[groupName].DrawIndex - 1;

                    Vector2 dbgSize = this.DebugFont.MeasureString(stat.StatName);

                    // Find Max X Size
                    if (dbgSize.X > xMaxSize) { xMaxSize = dbgSize.X; }

                    // Update Y Position
                    yDrawPos += dbgSize.Y + 5;

                    // X temporarily holds the label width; the second loop turns it into a
                    // position.
                    stat.StatPosHeader = new Vector2(dbgSize.X, yDrawPos);
                }

                // Update Drawing Area
                this.Statistics[groupName].DrawBGDest.Height = Convert.ToInt32(yDrawPos) - 50;
                this.Statistics[groupName].ValueXOffset = Convert.ToInt32(xMaxSize);

                foreach (StatEntry stat in this.Statistics[groupName].StatList.Values)
                {
                    // Right-aligns labels at xMaxSize + 20: with a widest label of 150 and this
                    // one 100, X = 70, ending at 170; values start 10 px later at xMaxSize + 30.
                    stat.StatPosHeader.X = this.Statistics[groupName].ValueXOffset - (stat.StatPosHeader.X - 20);
                    stat.StatPosValue = new Vector2(xMaxSize + 30, stat.StatPosHeader.Y);
                }
        }

        /// <summary>
        /// Call from the UI Overlay Draw event
        /// </summary>
        internal void DrawStats()
        {
            // Nothing at all is drawn while the overlay is hidden.
            if (this.SelectedIndex > -1)
            {
                // BackGround
                UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, this.Statistics.ElementAt(this.SelectedIndex).Value.DrawBGDest, UIGlobals.UITheme.ClipManager.fill_white, this.DrawBGColor);

                // Headings
                UIGlobals.SpriteBatchText.DrawString(this.DebugFont, "Ctrl+D+Num  (Zero to hide)", this.CtrLabelPos, Color.White);
                // All group headings are drawn, each in its own colour, so the selected one stands
                // out.
                foreach (KeyValuePair<string, StatGroup> stat in this.Statistics)
                {
                    UIGlobals.SpriteBatchText.DrawString(this.DebugFont, stat.Value.DrawIndex.ToString() + ") " + stat.Key, stat.Value.DrawPos, stat.Value.DrawHeaderColor);
                }

                // Selected Statistics
                foreach (StatEntry stat in this.Statistics.ElementAt(this.SelectedIndex).Value.StatList.Values)
                {
                // Label in white, value in wheat, at positions computed by UpdateStatGroup.
                UIGlobals.SpriteBatchText.DrawString(this.DebugFont, stat.StatName, stat.StatPosHeader, Color.White);
                UIGlobals.SpriteBatchText.DrawString(this.DebugFont, stat.StatValue, stat.StatPosValue, Color.Wheat);
            }
        }
        }


        //==================================================
        // Console Commands
        //==================================================

        private void Console_PrintReport(string[] cmd)
        {
            // Throws if the scene's current planet was never registered through
            // Planet_AddStatObject.
            this.PlanetStats[Manager.Scene.CurrentPlanetID].DumpStatsToFile();
            Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Console, "Stats saved to log!");
        }

        private void Console_BuildAvatar(string[] cmd)
        {
            // Runs the importer once with true and once with false; each run reports to chat on
            // its own.
            this.RunImporter(new ImportAvatar(true));
            this.RunImporter(new ImportAvatar(false));
        }

        private void RunImporter(ImportAvatar importer)
        {
            string resultMsg;
            // The returned flag picks the chat message type; the message is printed either way.
            if (importer.RunImport(out resultMsg))
            {
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Console, resultMsg);
            }
            else
            {
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Error, resultMsg);
            }
        }


        //==================================================
        // Class Members
        //==================================================

        // Collection
        internal Dictionary<string, StatGroup> Statistics;
        /// <summary>
        /// Zero-based index into the Statistics enumeration; -1 means hidden.
        /// </summary>
        internal int SelectedIndex;

        // Drawing Items
        private SpriteFont DebugFont;
        /// <summary>
        /// True until GUIThemeLoaded, because layout measures text with DebugFont.
        /// </summary>
        private bool SuspendLayout;
        private Vector2 CtrLabelPos;
        private Color DrawBGColor;

        // Stats
        private StatEntry Stat_Memory;
        private StatEntry Stat_FPS;
        private int MemoryUpdateCounter;
        /// <summary>
        /// Frame rate is averaged over this many frames.
        /// </summary>
        private const int FPS_SampleTotal = 200;  // smoothing frame rate
        private int[] FPS_Samples;
        private int FPS_SampleIndex;
        private float FPS_FrameRate;

        private StatEntry Stat_BytesIn;
        private StatEntry Stat_BytesOut;
        private StatEntry Stat_PacketsIn;
        private StatEntry Stat_PacketsOut;
        private StatEntry Stat_TotBytesIn;
        private StatEntry Stat_TotBytesOut;
        private StatEntry Stat_TotPacketsIn;
        private StatEntry Stat_TotPacketsOut;
        private readonly object Lock_NetStats;
        /// <summary>
        /// Per-second counts are reset every second; the totals below use long so they can keep
        /// growing.
        /// </summary>
        private int Net_BytesIn;
        private int Net_BytesOut;
        private int Net_PacketsIn;
        private int Net_PacketsOut;
        private long Net_TotalBytesIn;
        private long Net_TotalBytesOut;
        private long Net_TotalPacketsIn;
        private long Net_TotalPacketsOut;

        // Avatar
        private StatEntry Stat_AvatarAnim;
        internal StatEntry Stat_FlyMultiplyer;

        // Land Mass Planet Selection
        private StatEntry Stat_LandPlanetSelected;
        /// <summary>
        /// Stays -1 until ShowDebug, which keeps the frame loop from touching PlanetStats.
        /// </summary>
        private int SelectedPlanetIndex;
        private System.Guid SelectedPlanetID;
        private StatEntry Stat_QuadRendered;
        private StatEntry Stat_QuadMeshCreated;
        private StatEntry Stat_QuadMeshDestroyed;
        private StatEntry Stat_LandNodeCount;
        private StatEntry Stat_LandLowestLevel;
        private StatEntry Stat_LandMin;
        private StatEntry Stat_LandMax;
        private StatEntry Stat_LandTrisRendered;
        private StatEntry Stat_LandMeshWidth;
        private StatEntry Stat_LandVertexDistance;

        internal Dictionary<Guid, PlanetStats> PlanetStats;
    }



    //==================================================
    // Classes
    //==================================================

    internal class StatGroup
    {
        /// <summary>
        /// Headers start grey; SelectSection switches the selected one to light green.
        /// </summary>
        internal StatGroup(Rectangle drawDest)
        {
            this.StatList = new Dictionary<string, StatEntry>();
            this.DrawHeaderColor = Color.Gray;
            this.DrawBGDest = drawDest;
        }

        /// <summary>
        /// One-based position used for the heading number; StatEntry.StatGroupIndex holds this
        /// minus one.
        /// </summary>
        internal int DrawIndex; // Header
        internal Vector2 DrawPos;  // Header
        internal Color DrawHeaderColor;  // Header
        /// <summary>
        /// Background rectangle; its width comes from UpdateGroupHeadings and its height from
        /// UpdateStatGroup.
        /// </summary>
        internal Rectangle DrawBGDest;
        internal Dictionary<string, StatEntry> StatList;
        /// <summary>
        /// Width of the widest label in the group.
        /// </summary>
        internal int ValueXOffset;
    }

    internal class StatEntry
    {
        /// <summary>
        /// The value reads "Empty Value" until an update loop or caller assigns it.
        /// </summary>
        internal StatEntry(string name)
        {
            StatName = name;
            StatValue = "Empty Value";
            StatPosHeader = Vector2.Zero;
            StatPosValue = Vector2.Zero;
        }

        internal string StatName { get; }
        internal string StatValue { get; set; }
        internal int StatGroupIndex { get; set; }

        /// <summary>
        /// Public fields rather than properties, so layout can assign StatPosHeader.X in place on
        /// the Vector2 struct.
        /// </summary>
        internal Vector2 StatPosHeader;
        internal Vector2 StatPosValue;
    }


    internal class PlanetStats
    {
        internal string PlanetName;
        internal int NumberOfQuadNodes;
        internal int NumberOfQuadMeshesRendered;
        internal int QuadMeshCreated;
        internal int QuadMeshDestroyed;
        internal double LandHeight_Lowest;
        internal double LandHeight_Highest;

        /// <summary>
        /// Returns the smallest level key with at least one node, or int.MaxValue when none has
        /// any; the keys are copied to an array before iterating.
        /// </summary>
        internal int GetLowestQuadLevel()
        {
            int lvl = int.MaxValue;
            foreach (int k in this.dQuadStats.Keys.ToArray())
            {
                if (this.dQuadStats[k].qNodeCount > 0 && lvl > k) { lvl = k; }
            }
            return lvl;
        }

        /// <summary>
        /// Returns 0.0 when the chosen level is not in dQuadStats, as when GetLowestQuadLevel found
        /// no level with nodes.
        /// </summary>
        internal double GetLowestQuadWidth()
        {
            int lvl = this.GetLowestQuadLevel();
            if (this.dQuadStats.ContainsKey(lvl)) { return this.dQuadStats[lvl].qMeshWidth; }
            return 0.0;
        }

        internal void DumpStatsToFile()
        {
            // A "Terrain" log under the assembly path; lines are buffered and written out by
            // WriteToFile at the end.
            DebugLogger log = new DebugLogger(Utils.BaseUtils.AssemblyPath, "Terrain");
            log.AddLine("-");
            log.AddLine("Terrain Quad Widths");
            log.AddLine("-");
            foreach (KeyValuePair<int, Viewer.Developer.QuadStats> kvp in this.dQuadStats)
            {
                // Level 3 with a width of 12.5 prints as "Quad 03: Mesh Width = 0,012.50", since
                // the format forces at least four integer digits.
                log.AddLine(String.Format("Quad {0}: Mesh Width = {1}", kvp.Key.ToString("00"), kvp.Value.qMeshWidth.ToString("0,000.00")));
            }
            log.WriteToFile();
        }

        /// <summary>
        /// Keyed by quad level; Planet_QuadCreated only increments existing entries.
        /// </summary>
        internal Dictionary<int, QuadStats> dQuadStats = new Dictionary<int, QuadStats>();

    }

    /// <summary>
    /// Per-level mesh width and node count for one planet.
    /// </summary>
    internal class QuadStats
    {
        internal double qMeshWidth;
        internal int qNodeCount;
    }
}
