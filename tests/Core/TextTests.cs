/*
 * Tests for the page's text rules: string literals that are valid as JSON and as JavaScript, and
 * the words the tooltip hint shows for the reveal keys.
 */
using InfoPack.Core;
using Xunit;

namespace InfoPack.Tests;

public class TextTests
{
    [Fact]
    public void LiteralEscapesWhatBreaksJsonOrScript() =>
        Assert.Equal("\"a\\\"b\\\\c\\n\\r\\t\\u0001\\u2028\\u2029\"",
            JsText.Literal("a\"b\\c\n\r\t\u0001\u2028\u2029"));

    [Fact]
    public void LiteralKeepsChineseAndTreatsNullAsEmpty()
    {
        Assert.Equal("\"木箱 Chest\"", JsText.Literal("木箱 Chest"));
        Assert.Equal("\"\"", JsText.Literal(null));
    }

    [Theory]
    [InlineData("LeftShift", "Shift")]
    [InlineData("RightShift", "Shift")]
    [InlineData("LeftControl", "Ctrl")]
    [InlineData("RightControl", "Ctrl")]
    [InlineData("LeftAlt", "Alt")]
    [InlineData("RightAlt", "Alt")]
    [InlineData("None", "")]
    [InlineData("F", "F")]
    public void KeyShowsItsHintWord(string key, string word) => Assert.Equal(word, KeyNames.Display(key));
}
