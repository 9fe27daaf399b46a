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
        [Fact]
        public void UkLayout_GivesUkShiftedCharacters()
        {
            KeyMapper map = new KeyMapper("en-GB");

            Assert.Equal("\"", map.KeyMappedKey(Keys.D2, false));
            Assert.Equal("\u00A3", map.KeyMappedKey(Keys.D3, false));
            Assert.Equal("@", map.KeyMappedKey(Keys.OemQuotes, true));
            Assert.Equal("\u00AC", map.KeyMappedKey(Keys.OemTilde, true));
        }

        [Fact]
        public void UsLayout_GivesUsShiftedCharacters()
        {
            KeyMapper map = new KeyMapper("en-US");

            Assert.Equal("@", map.KeyMappedKey(Keys.D2, false));
            Assert.Equal("#", map.KeyMappedKey(Keys.D3, false));
            Assert.Equal("\"", map.KeyMappedKey(Keys.OemQuotes, true));
            Assert.Equal("~", map.KeyMappedKey(Keys.OemTilde, true));
        }
    }
}
