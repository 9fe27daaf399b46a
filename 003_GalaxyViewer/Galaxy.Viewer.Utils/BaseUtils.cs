using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Galaxy.Viewer.Utils
{
    internal static class BaseUtils
    {
        /// <summary>
        /// Folder of the viewer's program files, ending with a separator
        /// </summary>
        internal static readonly string AssemblyPath = AppContext.BaseDirectory;

        internal static readonly Version Version = Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Year the viewer was built
        /// </summary>
        internal static readonly int CopyrightYear = File.GetLastWriteTimeUtc(Assembly.GetExecutingAssembly().Location).Year;

        internal static Guid CalculateMD5Hash(string input)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
