/*
 * Compares a local record of installed files with a server list, downloads the changed files one
 * at a time as gzip archives, unpacks and SHA-1 checks them, then writes a restart script that
 * moves them into place. Check_Start opens the log, loads install.dat into FileSignatures keyed by
 * relative path and fetches update.dat asynchronously. Its callback marks each entry Update or
 * Delete, totals Update_Count and Prog_Max, and raises OnEventCheckComplete. Update_Start must
 * follow, since it relies on the open log and the filled dictionary. It chains downloads through
 * their completion handler, then decompresses, writes the new install.dat and the script, and
 * raises OnEventComplete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;

using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Update
{
    /// <summary>
    /// DimColor separates detail from status: per-file messages (downloaded, decompressed,
    /// removing) pass true, while stage and failure messages pass false.
    /// </summary>
    public delegate void Delegate_MessageEvent(String strMessage, Boolean DimColor);
    /// <summary>
    /// Both values are byte counts: ProgMax is the summed DownloadSize of files to update and
    /// ProgValue is the bytes received so far across all downloads.
    /// </summary>
    public delegate void Delegate_ProgressUpdate(Int32 ProgMax, Int32 ProgValue);
    public delegate void Delegate_UpdateCheckComplete();
    public delegate void Delegate_UpdateComplete();

    public class UpdateManager
    {
        public Delegate_MessageEvent OnEventMessage { get; set; }
        public Delegate_ProgressUpdate OnEventProgress { get; set; }

        public Delegate_UpdateComplete OnEventComplete { get; set; }
        public Delegate_UpdateCheckComplete OnEventCheckComplete { get; set; }

        private readonly String UpdateServerURL;

        private readonly String Path_Viewer;
        /// <summary>
        /// Staging folder for downloads and unpacked files; viewerPath is joined without a
        /// separator, so it must already end with one.
        /// </summary>
        public String Path_Updates;
        private readonly String FileName_InstallDAT;

        public String UpdateRestartScriptPath { get; private set; }

        /// <summary>
        /// Set during the check when a file is below its minimum version or is listed with a latest
        /// version but missing on disk.
        /// </summary>
        public Boolean Update_Force;
        /// <summary>
        /// Counts entries marked Update plus entries marked Delete during the check.
        /// </summary>
        public Int32 Update_Count;
        public String Update_ErrorMsg;

        /// <summary>
        /// BytesReceived from the previous progress event of the current download, so each event
        /// adds only the difference. Events reporting 1000 then 2500 add 1000 and then 1500. It is
        /// reset to 0 whenever a download ends.
        /// </summary>
        private Int64 Prog_LastRecBytes;
        private Int32 Prog_Max;
        private Int32 Prog_Value;

        /// <summary>
        /// Keyed by relative path, so one entry joins the install.dat record and the update.dat
        /// record for the same file.
        /// </summary>
        private Dictionary<String, UpdateFileSignature> FileSignatures;
        
        private const Int32 buffer_size = 4096;

        private StreamWriter LogFile;
        private readonly String LogBreakHeader;

        /// <summary>
        /// Records are separated by '&gt;' and fields within a record by '|'; WriteInstalDat uses
        /// the same characters.
        /// </summary>
        private readonly Char[] SplitLine;
        private readonly Char[] SplitEntry;
        #region Constructor

        /// <summary>
        /// Appends a platform folder to the server URL and a script extension to the restart path.
        /// The server URL must end in '/' because "win64/" and the others are appended directly. An
        /// unrecognised OS throws.
        /// </summary>
        public UpdateManager(String viewerPath, String serverURL)
        {
            Path_Viewer = viewerPath;
            Path_Updates = viewerPath + "Update" + Path.DirectorySeparatorChar;
            FileName_InstallDAT = "install.dat";
            SplitLine = new[] { '>' };
            SplitEntry = new[] { '|' };
            Update_ErrorMsg = String.Empty;

            LogBreakHeader = "==================================================";

            UpdateServerURL = serverURL;

            UpdateRestartScriptPath = viewerPath + "UpdateRestart";
            
            if (CommonUtils.OperatingSystem == Enum_OperatingSystem.Windows)
            {
                UpdateServerURL += "win64/";
                UpdateRestartScriptPath += ".bat";
            }
            else if (CommonUtils.OperatingSystem == Enum_OperatingSystem.Linux)
            {
                UpdateServerURL += "linux64/";
                UpdateRestartScriptPath += ".sh";
            }
            else if (CommonUtils.OperatingSystem ==Enum_OperatingSystem.MacOSX)
            {
                UpdateServerURL += "osx64/";
                UpdateRestartScriptPath += ".sh";
            }
            else
            {
                throw new Exception("Update manager was unable to determine the current operating environment");
            }
        }

        #endregion

        #region Check Section

        public void Check_Start()
        {
            // Removes any restart script left over from an earlier update before a new check
            // starts.
            if (File.Exists(UpdateRestartScriptPath)) { File.Delete(UpdateRestartScriptPath); }

            Log_Open();
            FileSignatures = new Dictionary<String, UpdateFileSignature>();

            // Read local install.dat file
            ReadInstallDat();

            // Download update.dat file
            Log_WriteLine("Requesting Update.dat", false, false);
            using (WebClient client = new WebClient())
            {
                client.DownloadDataCompleted += Download_ListDataComplete;
                // Returns at once; the list is handled later in Download_ListDataComplete.
                client.DownloadDataAsync(new Uri(UpdateServerURL + "update.dat"));
            }
        }

        /// <summary>
        /// Each record holds version|hash|relativePath. If install.dat is absent, the dictionary
        /// stays empty and every file in update.dat is treated as new. A repeated path makes Add
        /// throw.
        /// </summary>
        private void ReadInstallDat()
        {
            Log_WriteLine("Reading Install.dat", false, false);

            String installFile = Path_Viewer+FileName_InstallDAT;
            if (File.Exists(installFile))
            {
                using (StreamReader srFile = new StreamReader(installFile))
                {
                    String strFileData = srFile.ReadToEnd();
                    // The file starts with '>', so the first piece is empty and is skipped below.
                    // TrimEntries also strips the newline that ends each record.
                    String[] arrFiles = strFileData.Split(SplitLine, StringSplitOptions.TrimEntries);

                    foreach (String file in arrFiles)
                    {
                        if (String.IsNullOrEmpty(file)) { continue; }

                        String[] Params = file.Split(SplitEntry, StringSplitOptions.RemoveEmptyEntries);
                        UpdateFileSignature fileSig = new UpdateFileSignature(Path_Viewer, Params[2])
                        {
                            FileName = Path.GetFileName(Params[2]),
                            FileExtention = Path.GetExtension(Params[2]),
                            FileHash = Params[1],
                            VersionInstalled = new GalaxyVersion(Params[0]),
                        };
                        FileSignatures.Add(fileSig.PathRelative, fileSig);
                    }
                }
            }
        }

        /// <summary>
        /// Each update.dat record holds minimumVersion|latestVersion|hash|relativePath|size. On a
        /// download error the check still completes with Update_ErrorMsg set, so listeners must
        /// test that message rather than wait.
        /// </summary>
        private void Download_ListDataComplete(object sender, DownloadDataCompletedEventArgs e)
        {
            Log_WriteLine("Reading Update.dat", false, true);
            
            if (e.Error != null)
            {
                Log_WriteLine("Error Downloading update.dat", false, false);
                Log_WriteLine(e.Error.Message, false, false);
                Update_ErrorMsg = "Unable to check for updates at this time";
                OnEventCheckComplete?.Invoke();
                return;
            }

            Prog_Max = Prog_Value = 0;

            String updateData = Encoding.UTF8.GetString(e.Result);
            String[] updateArray = updateData.Split(SplitLine, StringSplitOptions.TrimEntries);
            for (Int32 i = 0; i < updateArray.Length; i++)
            {
                String line = updateArray[i];
                if (String.IsNullOrEmpty(line)) { continue; }
                String[] Params = line.Split(SplitEntry, StringSplitOptions.TrimEntries);
                String relativePath = Params[3];
                UpdateFileSignature fileSig;
                // A path that install.dat does not list gets a fresh signature with no installed
                // version recorded.
                if (!FileSignatures.ContainsKey(relativePath))
                {
                    fileSig = new UpdateFileSignature(Path_Viewer, relativePath)
                    {
                        FileName = Path.GetFileName(relativePath),
                        FileExtention = Path.GetExtension(relativePath)
                    };
                    FileSignatures.Add(relativePath, fileSig);
                    Log_WriteLine("Found new file " + fileSig.FileName, false, false);
                }
                else
                {
                    fileSig = FileSignatures[relativePath];
                }

                fileSig.VersionMinimum = new GalaxyVersion(Params[0]);
                fileSig.VersionLatest = new GalaxyVersion(Params[1]);
                fileSig.FileHash = Params[2];
                // Compressed files are named by their lowercased hash, so hash "AB12" is fetched
                // and saved as "ab12.gz".
                fileSig.PathDownload = Params[2].ToLower()+".gz";
                // A size field that is not numeric throws here and aborts the rest of the list.
                fileSig.DownloadSize = Convert.ToInt32(Params[4]);

                // Checked in order: older than latest means update, forced if also below minimum.
                // Otherwise, a missing file with a non-empty latest version is a forced update.
                // Anything else is left alone.
                if (fileSig.VersionInstalled < fileSig.VersionLatest)
                {
                    fileSig.UpdateAction = Enum_UpdateAction.Update;
                    if (fileSig.VersionInstalled < fileSig.VersionMinimum)
                    {
                        Update_Force = true;
                        Log_WriteLine("Update Forced - " + fileSig.PathRelative, false, false);
                    }
                    else
                    {
                        Log_WriteLine("Update Optional - " + fileSig.PathRelative, false, false);
                    }
                }
                else if (!File.Exists(fileSig.PathAbsolute) && !fileSig.VersionLatest.IsEmpty)
                {
                    fileSig.UpdateAction = Enum_UpdateAction.Update;
                    Update_Force = true;
                    Log_WriteLine("File Missing - " + fileSig.PathRelative, false, false);
                }
                else
                {
                    Log_WriteLine("File OK - " + fileSig.PathRelative, false, false);
                }
                
                if (fileSig.UpdateAction == Enum_UpdateAction.Update)
                {
                    Update_Count++;
                    // The progress maximum is the total compressed size; two files of 300 and 700
                    // bytes give 1000.
                    Prog_Max += fileSig.DownloadSize;
                }
            }

            // Check for old assets
            foreach (KeyValuePair<String, UpdateFileSignature> pair in FileSignatures)
            {
                // Any entry whose latest version is empty is marked for deletion, such as a file
                // that only install.dat lists.
                if (pair.Value.VersionLatest.IsEmpty)
                {
                    Log_WriteLine("File Will Be Deleted - " + pair.Key, false, false);
                    Update_Count++;
                    pair.Value.UpdateAction = Enum_UpdateAction.Delete;
                }
            }

            Prog_LastRecBytes = 0;
            OnEventCheckComplete?.Invoke();
        }
        #endregion

        #region Update Section
        /// <summary>
        /// Creates the staging folder if needed, resets the progress display to zero and starts the
        /// download chain.
        /// </summary>
        public void Update_Start()
        {
            if (!Directory.Exists(Path_Updates))
            {
                Directory.CreateDirectory(Path_Updates);
            }

            OnEventProgress?.Invoke(Prog_Max, 0);
            OnEventMessage?.Invoke("Downloading updates...", false);
            Log_WriteLine("Starting Downloads", true,true);
            Update_CallDownload();
        }

        /// <summary>
        /// Starts the first Update entry that is not yet downloaded and returns;
        /// Download_FileComplete calls back here, so files download one at a time in dictionary
        /// order. When none remain, decompression runs inside the same try. A missing archive or
        /// hash mismatch is then caught here too, which stops the update without raising
        /// OnEventComplete.
        /// </summary>
        private void Update_CallDownload()
        {
            try
            {
                foreach (KeyValuePair<String, UpdateFileSignature> pair in FileSignatures)
                {
                    if (pair.Value.UpdateAction == Enum_UpdateAction.Update && !pair.Value.IsDownloaded)
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadProgressChanged += Download_FileProgressChanged;
                            client.DownloadFileCompleted += Download_FileComplete;

                            Log_WriteLine($"Downloading: {pair.Value.PathDownload} ({pair.Value.DownloadSize} Bytes)", false, false);

                            // The signature is passed as user state so the completion handler
                            // knows which file finished.
                            client.DownloadFileAsync(new Uri(UpdateServerURL + pair.Value.PathDownload), Path_Updates + pair.Value.PathDownload, pair.Value);
                            return;
                        }
                    }
                }

                Log_WriteLine("All Downloads Complete!", true, false);

                Update_DecompressFiles();
            }
            catch (Exception ex)
            {
                Log_WriteLine("ERROR: Download Error! " + ex.Message, false, false);
                Log_WriteLine(ex.ToString(), false, false);
                Update_ErrorMsg = ex.Message; 
                OnEventMessage?.Invoke("Download failed: " + ex.Message, false);
                return;
            }
        }

        /// <summary>
        /// Builds the restart script in call order: clear caches, delete or copy each file, copy
        /// the new install.dat, then remove the staging folder. Files on disk are not replaced
        /// here, except UpdateRestart files.
        /// </summary>
        private void Update_DecompressFiles()
        {
            OnEventMessage?.Invoke("Decompressing updates...", false);

            Log_WriteLine("Decompressing updates", false, true);

            UpdateScript script = new UpdateScript(CommonUtils.OperatingSystem, Path_Viewer, UpdateRestartScriptPath);

            // Clear caches
            script.ClearCacheCommands();
            
            // Loop through other files assets
            foreach (KeyValuePair<String, UpdateFileSignature> pair in FileSignatures)
            {
                switch (pair.Value.UpdateAction)
                {
                    case Enum_UpdateAction.Delete:
                        // A delete is queued only if the file exists; the script performs the
                        // removal.
                        if (File.Exists(pair.Value.PathAbsolute))
                        {
                            script.AddFileToDelete(pair.Value.PathRelative);
                            Log_WriteLine("Marking For Delete: " + pair.Value.PathRelative, false, false);
                            OnEventMessage?.Invoke($"Removing {pair.Value.FileName}", true);
                        }
                        break;
                    case Enum_UpdateAction.Update:
                        // A false result means the file was already moved into place, so no copy
                        // is queued.
                        Boolean result = DecompressFile(pair.Value);
                        if (result)
                        {
                            script.AddFileToCopy(GetFilePath_UpdateFile(pair.Value, false, false), pair.Value.PathRelative);
                        }
                        break;
                }
            }
            Log_WriteLine("All files decompressed", true, false);

            // Write new install.dat
            String filePath = Path_Updates + FileName_InstallDAT;
            // The new install.dat is written into the staging folder and copied by the script, so
            // the record changes along with the files.
            WriteInstalDat(filePath);

            // Copy install.dat
            script.AddFileToCopy("Update"+ Path.DirectorySeparatorChar + FileName_InstallDAT, FileName_InstallDAT);

            // Delete update folder
            script.DeleteUpdateFolderCommand();

            Log_WriteLine("Writing UpdateRestart Script", false, false);
            script.WriteScript();

            Log_WriteLine("Restarting Galaxy Viewer...", false, false);
            OnEventComplete?.Invoke();
        }

        /// <summary>
        /// Unpacks Update/&lt;hash&gt;.gz into Update/&lt;hash&gt;&lt;extension&gt;, then compares
        /// the hex SHA-1 of the result with FileHash, ignoring case. A missing archive or a
        /// mismatch throws. For PathDownload "ab12.gz" and extension ".dll", the output is
        /// Update/ab12.dll.
        /// </summary>
        private Boolean DecompressFile(UpdateFileSignature fileSig)
        {
            Log_WriteLine("Decompressing: " + fileSig.PathDownload, false, false);

            String sourceFile = GetFilePath_UpdateFile(fileSig, true, true);
            String targetFile = GetFilePath_UpdateFile(fileSig, false, true);
            
            if (!File.Exists(sourceFile))
            {
                Log_WriteLine("Decompress aborted due to download file missing!: " + fileSig.PathDownload, true, true);
                throw new Exception("Decompress aborted due to download file missing!");
            }

            using (FileStream compressedFIleStream = new FileStream(sourceFile, FileMode.Open))
            using (GZipStream decompressionStream = new GZipStream(compressedFIleStream, CompressionMode.Decompress))
            using (FileStream decompressedFileStream = new FileStream(targetFile, FileMode.Create))
            {
                byte[] buffer = new byte[buffer_size];
                Int32 num_read;
                while ((num_read = decompressionStream.Read(buffer, 0, buffer_size)) > 0)
                {
                    decompressedFileStream.Write(buffer, 0, num_read);
                }
            }

            using (FileStream decompressedFileStream = new FileStream(targetFile, FileMode.Open))
            {
                if (!Convert.ToHexString(SHA1.HashData(decompressedFileStream)).Equals(fileSig.FileHash, StringComparison.OrdinalIgnoreCase))
                {
                    Log_WriteLine("Decompress aborted due to hash mismatch!: " + fileSig.PathDownload, true, true);
                    throw new Exception("Hash check failed for " + fileSig.FileName);
                }
            }

            OnEventMessage?.Invoke($"Decompressed {fileSig.FileName}", true);

            // A path containing "UpdateRestart" replaces the installed file now instead of through
            // the script; returning false keeps it off the copy list.
            if (fileSig.PathRelative.Contains("UpdateRestart"))
            {
                // trick to allow batch scripts to rewrite themselves
                Log_WriteLine("Moving UpdateRestart associated file", false, false);
                if (File.Exists(fileSig.PathAbsolute)) { File.Delete(fileSig.PathAbsolute); }
                File.Move(targetFile, fileSig.PathAbsolute);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops ".gz" from PathDownload, then adds either ".gz" back or the file's own extension.
        /// For "ab12.gz" and ".dll", the relative uncompressed path is Update/ab12.dll.
        /// </summary>
        private String GetFilePath_UpdateFile(UpdateFileSignature fileSig, Boolean isCompressed, Boolean isAbsolute)
        {
            String filePath = "Update" + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileSig.PathDownload);
            if (isAbsolute) { filePath = Path_Viewer + filePath; }
            if (isCompressed) { return filePath + ".gz"; }
            return filePath + fileSig.FileExtention;
        }

        private void Download_FileProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
        {
            Prog_Value += Convert.ToInt32(e.BytesReceived - Prog_LastRecBytes);
            Prog_LastRecBytes = e.BytesReceived;
            OnEventProgress?.Invoke(Prog_Max, Prog_Value);
        }

        /// <summary>
        /// On error or cancel, the chain stops and IsDownloaded stays false, so a later
        /// Update_Start downloads only the files that did not finish.
        /// </summary>
        private void Download_FileComplete(Object sender, AsyncCompletedEventArgs e)
        {
            UpdateFileSignature fileSig = (UpdateFileSignature)e.UserState;
            if (e.Error != null || e.Cancelled)
            {
                String reason = e.Error != null ? e.Error.Message : "Download cancelled";
                Log_WriteLine("ERROR: Download Error! " + fileSig.PathDownload + " - " + reason, false, false);
                Update_ErrorMsg = reason;
                OnEventMessage?.Invoke("Download failed: " + reason, false);
                Prog_LastRecBytes = 0;
                return;
            }
            fileSig.IsDownloaded = true;
            OnEventMessage?.Invoke($"Downloaded {fileSig.FileName}", true);
            Prog_LastRecBytes = 0;
            Update_CallDownload();
        }
        #endregion

        /// <summary>
        /// Writes "&gt;latestVersion|hash|relativePath" and a newline for every entry not marked
        /// Delete, which is the layout ReadInstallDat parses. Entries that were not updated are
        /// recorded at their latest version too.
        /// </summary>
        private void WriteInstalDat(String filePath)
        {
            if (File.Exists(filePath)) { File.Delete(filePath); }

            using (StreamWriter streamOut = new StreamWriter(filePath))
            {
                foreach (KeyValuePair<String, UpdateFileSignature> kvp in FileSignatures)
                {
                    if (kvp.Value.UpdateAction != Enum_UpdateAction.Delete)
                    {
                        streamOut.Write(SplitLine[0] + kvp.Value.VersionLatest.ToString());
                        streamOut.Write(SplitEntry[0] + kvp.Value.FileHash);
                        streamOut.Write(SplitEntry[0] + kvp.Value.PathRelative + Environment.NewLine);
                    }
                }
                streamOut.Close();
            }
        }

        #region Log Files
        /// <summary>
        /// Log names have minute resolution, so a second run within the same minute overwrites that
        /// minute's log.
        /// </summary>
        private void Log_Open()
        {
            if (!Directory.Exists(Path_Viewer + "Logs"))
            {
                Directory.CreateDirectory(Path_Viewer + "Logs");
            }

            Log_ClearOld();

            String timeStamp = DateTime.Now.ToString("yy-MM-dd_HH-mm");
            LogFile = new StreamWriter(Path_Viewer + "Logs" + Path.DirectorySeparatorChar + "Update_" + timeStamp + ".log");
            Log_WriteLine("=== Galaxy Update ===", true, false);
            Log_WriteLine("Local Date: " + DateTime.Now.ToLongDateString() + " at " + DateTime.Now.ToLongTimeString(), false, false);
            if (CommonUtils.OperatingSystem == Enum_OperatingSystem.Windows)
            {
                Log_WriteLine("Target Environment: Windows x64", false, false);
            }
            else if (CommonUtils.OperatingSystem == Enum_OperatingSystem.Linux)
            {
                Log_WriteLine("Target Environment: Linux x64", false, false);
            }
            else if (CommonUtils.OperatingSystem == Enum_OperatingSystem.MacOSX)
            {
                Log_WriteLine("Target Environment: Mac OsX x64", false, false);
            }
            Log_WriteLine("Target Server: " + UpdateServerURL, false, true);
        }

        private void Log_WriteLine(String strMsg, Boolean DrawLineBefore, Boolean DrawLineAfter)
        {
            if (DrawLineBefore) { LogFile.WriteLine(LogBreakHeader); }
            // Line times are UTC, while the header written by Log_Open shows local date and time.
            LogFile.WriteLine(DateTime.UtcNow.ToLongTimeString() + " - " + strMsg);
            if (DrawLineAfter) { LogFile.WriteLine(LogBreakHeader); }
        }

        /// <summary>
        /// LogFile is set to null, so a second call does nothing.
        /// </summary>
        public void Log_Close()
        {
            if (LogFile != null)
            {
                Log_WriteLine("Log End", false, true);
                LogFile.Close();
                LogFile.Dispose();
                LogFile = null;
            }
        }

        private void Log_ClearOld()
        {
            // Removes update logs whose last access time is more than two days before now.
            String[] files = Directory.GetFiles(Path_Viewer + "Logs", "Update_*.log");
            DateTime cutoff = DateTime.Now.AddDays(-2);

            foreach (String file in files)
            {
                FileInfo info = new FileInfo(file);
                if (info.LastAccessTime < cutoff)
                {
                    info.Delete();
                }
            }
        }
        #endregion
    }
}
