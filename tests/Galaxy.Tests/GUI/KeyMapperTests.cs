using Galaxy.Viewer.GUI;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Galaxy.Tests.GUI
{
    /// <summary>
    /// The shifted characters the text boxes ask the key mapper for
    /// </summary>
    public class KeyMapperTests
    {
        /// <summary>
        /// Each row gives what the mapper returns for the same four keys under one culture's
        /// layout, so the culture alone decides these characters.
        /// </summary>
        [Theory]
        [InlineData("en-GB", "\"", "\u00A3", "@", "\u00AC")]
        [InlineData("en-US", "@", "#", "\"", "~")]
        public void Layout_DecidesShiftedCharacters(string cultureName, string two, string three, string quotes, string tilde)
        {
            KeyMapper map = new KeyMapper(cultureName);

            Assert.Equal(two, map.KeyMappedKey(Keys.D2, false));
            Assert.Equal(three, map.KeyMappedKey(Keys.D3, false));
            Assert.Equal(quotes, map.KeyMappedKey(Keys.OemQuotes, true));
            Assert.Equal(tilde, map.KeyMappedKey(Keys.OemTilde, true));
        }
    }
}
