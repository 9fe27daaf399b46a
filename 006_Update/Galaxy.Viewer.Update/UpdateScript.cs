using System;
using System.Collections.Generic;
using System.IO;

using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Update
{
    /// <summary>
    /// Collects commands for the restart script. They run in the order added, followed by the
    /// restart line.
    /// </summary>
    class UpdateScript
    {
        private readonly List<String> ScriptCommands;

        private readonly String Template_Copy;
        private readonly String Template_DeleteFile;
        private readonly String Template_DeleteDir;
        private readonly String Template_Restart;

        private readonly String AppPath;
        private readonly String ScriptPath;
        private readonly Boolean IsShell;

        internal UpdateScript(Enum_OperatingSystem opSystem, String appPath, String scriptPath)
        {
            ScriptCommands = new List<String>();
            AppPath = appPath;
            ScriptPath = scriptPath;
            
            switch (opSystem)
            {
                case Enum_OperatingSystem.Windows:
                    // Piping "F" answers xcopy's question of whether the target is a file or a
                    // directory.
                    Template_Copy = "echo F|xcopy /s/y \"{0}\" \"{1}\"";
                    Template_DeleteFile = "del /Q \"{0}\"";
                    Template_DeleteDir = "rmdir \"{0}\" /s /q";
                    Template_Restart = "start \"\" \"Galaxy.Viewer.exe\"";
                    IsShell = false;
                    break;
                case Enum_OperatingSystem.Linux:
                case Enum_OperatingSystem.MacOSX:
                    Template_Copy = "mkdir -p \"$(dirname '{1}')\" && cp '{0}' '{1}'";
                    Template_DeleteFile = "rm -f '{0}'";
                    Template_DeleteDir = "rm -rf '{0}'";
                    Template_Restart = "dotnet \"Galaxy.Viewer.dll\"";
                    IsShell = true;
                    break;
                default:
                    throw new Exception("Operating System not recognised");
            }
        }

        /// <summary>
        /// Shell arguments sit inside single quotes, so each ' becomes '\'' (close, escaped quote,
        /// reopen), e.g. it's becomes it'\''s. Batch arguments sit inside double quotes, so those
        /// are removed, and % is doubled to stop variable expansion.
        /// </summary>
        private String EscapeArgument(String value)
        {
            if (value == null) { return value; }
            if (IsShell) { return value.Replace("'", "'\\''"); }
            return value.Replace("\"", String.Empty).Replace("%", "%%");
        }

        internal void AddFileToCopy(String fileSource, String fileTarget)
        {
            ScriptCommands.Add(String.Format(Template_Copy, EscapeArgument(fileSource), EscapeArgument(fileTarget)));
        }

        internal void AddFileToDelete(String filePath)
        {
            ScriptCommands.Add(String.Format(Template_DeleteFile, EscapeArgument(filePath)));
        }

        internal void AddDirectoryToDelete(String filePath)
        {
            // A trailing separator is appended to the directory path.
            ScriptCommands.Add(String.Format(Template_DeleteDir, EscapeArgument(filePath+Path.DirectorySeparatorChar)));
        }

        internal void ClearCacheCommands()
        {
            AddDirectoryToDelete(AppPath + "Content" + Path.DirectorySeparatorChar + "Cache");
            AddDirectoryToDelete(AppPath + "Content" + Path.DirectorySeparatorChar + "Meta");
            AddDirectoryToDelete(AppPath + "Content" + Path.DirectorySeparatorChar + "Temp");
        }

        internal void DeleteUpdateFolderCommand()
        {
            AddDirectoryToDelete(AppPath + "Update");
        }

        internal void WriteScript()
        {
            if (File.Exists(ScriptPath)) { File.Delete(ScriptPath); }

            using (StreamWriter streamOut = new StreamWriter(ScriptPath))
            {
                if (IsShell)
                {
                    streamOut.WriteLine("#!/bin/bash");
                    // Relative paths in the commands resolve against AppPath only in the shell
                    // script; the batch script sets no directory.
                    streamOut.WriteLine("cd '" + EscapeArgument(AppPath) + "'");
                }

                foreach (String Line in ScriptCommands)
                {
                    streamOut.WriteLine(Line);
                }

                streamOut.WriteLine(Template_Restart);
                streamOut.Close();
            }

            // The user execute bit is added so the shell script can be run directly.
            if (IsShell) { File.SetUnixFileMode(ScriptPath, File.GetUnixFileMode(ScriptPath) | UnixFileMode.UserExecute); }
        }
    }
}
