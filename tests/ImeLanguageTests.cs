/*
 * Tests the romaji helpers of IconListBox.Ime and ImeLanguage.GetMessage.
 */
using Xunit;

namespace Cyvino.Components.Tests
{
    public class ImeLanguageTests
    {
        [Theory]
        [InlineData("かっこ", "(ka|ca)(kko|cco)")]
        [InlineData("キャンプ", "kya(nn|n)pu")]
        [InlineData("ａｂ(c)", @"ab\(c\)")]
        [InlineData("", "")]
        public void GetRomajiTurnsTheReadingIntoAPattern(string text, string pattern)
        {
            // Small tsu doubles each alternative of the next syllable, ん becomes (nn|n),
            // full-width letters become ASCII with the brackets escaped, and empty input gives
            // empty output.
            Assert.Equal(pattern, IconListBox.Ime.GetRomaji(text));
        }

        [Theory]
        [InlineData("cak", true)]
        [InlineData("kakko", true)]
        [InlineData("kakkoi", false)]
        [InlineData("kb", false)]
        public void StartsWithAcceptsPartialAndCompleteInputOnly(string typed, bool expected)
        {
            // A prefix of any alternative matches, as does the complete word. Extra trailing input
            // such as "i", or a wrong letter, fails.
            Assert.Equal(expected, IconListBox.Ime.StartsWith(IconListBox.Ime.GetRomaji("かっこ"), typed));
        }

        [Fact]
        public void GetMessageGivesTheSystemTextOfAnHResult()
        {
            // Gives the system's text with its trailing CRLF, or "Unknown" when no text exists for
            // the code.
            Assert.Equal("Class not registered\r\n", IME.ImeLanguage.GetMessage(unchecked((int)0x80040154)));
            Assert.Equal("Unknown", IME.ImeLanguage.GetMessage(unchecked((int)0x80001234)));
        }
    }
}
