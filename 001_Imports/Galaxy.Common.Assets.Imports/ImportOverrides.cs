using System;
using System.Collections.Generic;
using System.IO;

namespace Galaxy.Common.Assets.Imports
{
    public class ImportOverrides
    {
        public Dictionary<string, string> arrOverrides;
        private string path_overrides;

        public ImportOverrides(string strDirectory)
        {
            arrOverrides = new Dictionary<string, string>();
            path_overrides = strDirectory + Path.DirectorySeparatorChar + "import_overrides.txt";
        }

        /// <summary>
        /// Reads the Build Instructions out of the File
        /// </summary>
        /// <returns></returns>
        public bool ReadOverrides()
        {
            // A missing file returns false and leaves the dictionary unchanged.
            if (!File.Exists(path_overrides))
            {
                return false;
            }

            // Read Overrides File
            using (StreamReader sr = new StreamReader(path_overrides))
            {
                string strLine;

                while ((strLine = sr.ReadLine()) != null)
                {
                    // Cleanup the Line
                    strLine = strLine.Trim();

                    // Lines without '=' and lines starting with ';' after trimming are skipped.
                    // Text after a second '=' is dropped. A repeated key makes Add throw, even
                    // across calls, because the dictionary is never cleared.
                    if (strLine.Contains('=') && !strLine.StartsWith(";"))
                    {
                        // Read the Instruction
                        string[] arrRow = strLine.Split('=');

                        // Load the Instruction into the Dictionary for future use...
                        arrOverrides.Add(arrRow[0].Trim(), arrRow[1].Trim());
                    }
                }
            }

            return true;
        }
    }
}
