/*
 * Holds a four-part dotted version number in an int array and compares versions component by
 * component. A version is built from four ints or parsed from a string, and ToString writes it
 * back with all four parts. The comparison operators, equality and IsEmpty all index positions 0
 * to 3, so ver_numbers must hold at least four entries. The two constructors and ParseString
 * guarantee that.
 */
namespace Galaxy.Common.Utils
{
    using System;

    public struct GalaxyVersion
    {
        /// <summary>
        /// Because this is an array inside a struct, copying the struct copies only the reference,
        /// and the copies share the same four numbers.
        /// </summary>
        public int[] ver_numbers;
        public GalaxyVersion(string VerString)
        {
            this = ParseString(VerString);
        }

        public GalaxyVersion(int Maj, int Min, int Build, int Rev)
        {
            ver_numbers = new[] { Maj, Min, Build, Rev };
        }

        public bool IsEmpty
        {
            get
            {
                // Only components above zero count, so a version whose parts are all zero or
                // negative reports empty.
                for (var c = 0; c < 4; c++)
                {
                    if (ver_numbers[c] > 0)
                        return false;
                }

                return true;
            }
        }

        // Zero Object
        public static GalaxyVersion Empty => new GalaxyVersion(0, 0, 0, 0);
        public static bool operator <(GalaxyVersion left, GalaxyVersion right)
        {
            for (var c = 0; c < 4; c++)
            {
                if (left.ver_numbers[c] < right.ver_numbers[c])
                    return true;
                if (left.ver_numbers[c] > right.ver_numbers[c])
                    return false;
            }

            return false;
        }

        public static bool operator >(GalaxyVersion left, GalaxyVersion right)
        {
            for (var c = 0; c < 4; c++)
            {
                if (left.ver_numbers[c] > right.ver_numbers[c])
                    return true;
                if (left.ver_numbers[c] < right.ver_numbers[c])
                    return false;
            }

            return false;
        }

        /// <summary>
        /// This uses the same scan as &lt;, but equal versions reach the end and return true.
        /// </summary>
        public static bool operator <=(GalaxyVersion left, GalaxyVersion right)
        {
            for (var c = 0; c < 4; c++)
            {
                if (left.ver_numbers[c] < right.ver_numbers[c])
                    return true;
                if (left.ver_numbers[c] > right.ver_numbers[c])
                    return false;
            }

            return true;
        }

        public static bool operator >=(GalaxyVersion left, GalaxyVersion right)
        {
            for (var c = 0; c < 4; c++)
            {
                if (left.ver_numbers[c] > right.ver_numbers[c])
                    return true;
                if (left.ver_numbers[c] < right.ver_numbers[c])
                    return false;
            }

            return true;
        }

        public static bool operator ==(GalaxyVersion left, GalaxyVersion right)
        {
            for (var c = 0; c < 4; c++)
            {
                if (left.ver_numbers[c] != right.ver_numbers[c])
                    return false;
            }

            return true;
        }

        public static bool operator !=(GalaxyVersion left, GalaxyVersion right)
        {
            for (var c = 0; c < 4; c++)
            {
                if (left.ver_numbers[c] != right.ver_numbers[c])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each dot-separated part goes to Convert.ToInt32, and missing parts stay zero, so "1.5"
        /// becomes 1.5.0.0. A fifth part throws IndexOutOfRangeException, and a non-numeric part
        /// throws FormatException.
        /// </summary>
        public static GalaxyVersion ParseString(string strInput)
        {
            var tempGalaxy = new GalaxyVersion {ver_numbers = new int[4]};
            if (string.IsNullOrEmpty(strInput))
                return tempGalaxy;
            var str_split = strInput.Split('.');
            for (var c = 0; c < str_split.Length; c++)
                tempGalaxy.ver_numbers[c] = Convert.ToInt32(str_split[c]);
            return tempGalaxy;
        }

        public override string ToString()
        {
            return $"{ver_numbers[0]}.{ver_numbers[1]}.{ver_numbers[2]}.{ver_numbers[3]}";
        }
    }
}
