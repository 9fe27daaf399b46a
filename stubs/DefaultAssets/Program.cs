// Stand-in: writes the default asset set that the stand-in Galaxy server serves (the maker's art and
// shaders are not part of the project; these are plain generated placeholders).
using System;
using System.IO;

namespace Galaxy.Stubs.DefaultAssets
{
    public static class Program
    {
        /// <summary>
        /// usage: DefaultAssets FOLDER -- writes every default asset as FOLDER/&lt;id&gt;&lt;ext&gt; with its FOLDER/&lt;id&gt;.met
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DefaultAssets FOLDER");
                return 2;
            }
            Write(args[0]);
            Console.WriteLine("Default assets written to " + Path.GetFullPath(args[0]));
            return 0;
        }

        public static void Write(string folder)
        {
            Directory.CreateDirectory(folder);
            DefaultShaders.Write(folder);
            DefaultAssetSet.Write(folder);
        }
    }
}
