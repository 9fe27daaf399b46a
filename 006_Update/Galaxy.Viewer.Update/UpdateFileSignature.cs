using System;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Update
{
    public class UpdateFileSignature
    {
        public String PathAbsolute;
        public String PathRelative;
        public String PathDownload;

        public String FileName;
        public String FileExtention;
        public String FileHash;

        public Int32 DownloadSize;
        
        public Enum_UpdateAction UpdateAction;
        public Boolean IsDownloaded;

        public GalaxyVersion VersionInstalled;
        public GalaxyVersion VersionMinimum;
        public GalaxyVersion VersionLatest;

        public UpdateFileSignature(String basePath, String relativePath)
        {
            // Concatenation inserts no separator, so basePath must end with one or relativePath
            // begin with one, e.g. "C:\App\" + "bin\a.dll".
            PathAbsolute = basePath + relativePath;
            PathRelative = relativePath;

            // Versions start as Empty rather than null.
            VersionInstalled = GalaxyVersion.Empty;
            VersionMinimum = GalaxyVersion.Empty;
            VersionLatest = GalaxyVersion.Empty;
        }
    }
}
