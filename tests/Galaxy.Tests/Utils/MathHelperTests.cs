using System;
using System.Globalization;
using System.Threading;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Xunit;

namespace Galaxy.Tests.Utils
{
    /// <summary>
    /// Rules of the shared math helpers that positions, picking, dates and zone hashes rest on
    /// </summary>
    public class MathHelperTests
    {
        /// <summary>
        /// The planet centre lies 2.992e+08 along X, so the conversions are tested with large
        /// absolute values.
        /// </summary>
        private static readonly DVector3 Earth = new DVector3(2.992e+08, 0, 0);

        // a plain anchor, and the poles, where the zone frame needs no turn or a half turn
        [Theory]
        [InlineData(1.0, 2.0, 3.0)]
        [InlineData(0.0, 1.0, 0.0)]
        [InlineData(0.0, -1.0, 0.0)]
        public void ZoneSpace_RoundTripsAndAnchorUpIsPlusY(double x, double y, double z)
        {
            DVector3 up = DVector3.Normalize(new DVector3(x, y, z));
            // The anchor lies 6371000 from the centre along up.
            DVector3 anchor = up * 6371000.0;

            Vector3 zone = new Vector3(12.5f, 3.25f, -40f);
            DVector3 abs = GalaxyMathHelper.ZoneToAbs(Earth, anchor, zone);
            Vector3 back = GalaxyMathHelper.AbsToZone(Earth, anchor, abs);
            // Zone coordinates are float, so the round trip is compared to 2 decimal places.
            Assert.Equal(zone.X, back.X, 2);
            Assert.Equal(zone.Y, back.Y, 2);
            Assert.Equal(zone.Z, back.Z, 2);
            // The length of the zone offset equals its distance from the anchor, so the mapping
            // turns and shifts but never scales.
            Assert.Equal(zone.Length(), DVector3.Distance(abs, Earth + anchor), 2);

            // 10 m above the anchor is 10 m up in zone space, where physics pulls along -Y
            Vector3 above = GalaxyMathHelper.AbsToZone(Earth, anchor, Earth + anchor + up * 10.0);
            Assert.Equal(0f, above.X, 2);
            Assert.Equal(10f, above.Y, 2);
            Assert.Equal(0f, above.Z, 2);
        }

        [Fact]
        public void ClickMap_IdSurvivesEightBitColourAndBlankIsNoId()
        {
            // The ids cross each byte boundary (255/256, 65535/65536) up to 0xFFFFFF, the largest
            // that fits in three 8-bit channels.
            foreach (int id in new[] { 50, 255, 256, 65535, 65536, 0x123456, 0xFFFFFF })
            {
                // the hover map is an 8 bit colour target sampled back as Color
                Color pixel = new Color(GalaxyMathHelper.ClickMapIDToVector(id));
                Assert.Equal(id, GalaxyMathHelper.ColourToClickMapID(pixel.ToVector4()));
            }
            // Black reads as 0, so 0 can never be a real id.
            Assert.Equal(0, GalaxyMathHelper.ColourToClickMapID(Color.Black.ToVector4()));
        }

        [Fact]
        public void TimeStamp_IsUnixSecondsInUtc()
        {
            DateTime known = GalaxyTimeStamp.Date_FromTimestamp(1700000000);
            // Seconds count from the Unix epoch, and the result is UTC, not local time.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), known);
            Assert.Equal(DateTimeKind.Utc, known.Kind);

            DateTime now = GalaxyTimeStamp.Date_FromTimestamp(GalaxyTimeStamp.Now);
            // A range of 0 to 2 s allows for time passing during the test. Now cannot run ahead of
            // UtcNow.
            Assert.InRange((DateTime.UtcNow - now).TotalSeconds, 0, 2);
        }

        [Fact]
        public void DVector3_ToStringIsFullPrecisionAndCultureInvariant()
        {
            DVector3 v = new DVector3(0.1, -2.5, 6371000.123456789);
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Comma decimals and a "~" negative sign would show up at once if ToString used
                // the current culture.
                CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                comma.NumberFormat.NumberDecimalSeparator = ",";
                comma.NumberFormat.NegativeSign = "~";
                Thread.CurrentThread.CurrentCulture = comma;
                Assert.Equal("{X:0.1 Y:-2.5 Z:6371000.123456789}", v.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }

            // BitIncrement gives the next larger double. The strings must differ, so ToString
            // keeps every digit needed to tell them apart.
            DVector3 next = new DVector3(0.1, -2.5, Math.BitIncrement(6371000.123456789));
            Assert.NotEqual(v.ToString(), next.ToString());
        }
    }
}
