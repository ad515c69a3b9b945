using Xunit;

// The Wi-Fi page's own keyboard composes Hangul from the jamo keys.
public class HangulComposerTests
{
    private static HangulComposer Typed(string keys)
    {
        var composer = new HangulComposer();
        foreach (char c in keys) composer.Input(c);
        return composer;
    }

    [Theory]
    [InlineData("ㄷㅏㄹㄱ", "닭")]            // compound final
    [InlineData("ㄱㅏㄴㅏ", "가나")]          // a final moves on to the next syllable
    [InlineData("ㅇㅏㄴㅈㅏ", "안자")]        // of a compound final only the back consonant moves
    [InlineData("ㄱㅗㅏㅇ", "광")]            // compound vowel
    [InlineData("ㄸㅏㄸ", "따ㄸ")]           // ㄸ cannot be a final
    [InlineData("ㄱㅏㅂㅅㅅ", "값ㅅ")]          // no third consonant in a final
    [InlineData("ㅏㅗㅏ", "ㅏㅘ")]            // lone vowels
    [InlineData("ㄱㅏa1 ㄴ", "가a1 ㄴ")]      // other characters commit the syllable
    public void Input_ComposesSyllables(string keys, string text)
    {
        Assert.Equal(text, Typed(keys).Text);
    }

    // A finished syllable typed whole is taken apart again, so the next vowel takes its final.
    [Fact]
    public void Input_FinishedSyllableGoesOnComposing()
    {
        Assert.Equal("가달기", Typed("ㄱㅏ닭ㅣ").Text);
    }

    [Theory]
    [InlineData("ㄷㅏㄹㄱ", 1, "달")]
    [InlineData("ㄷㅏㄹㄱ", 2, "다")]
    [InlineData("ㄷㅏㄹㄱ", 3, "ㄷ")]
    [InlineData("ㄷㅏㄹㄱ", 4, "")]
    [InlineData("ㄱㅗㅏ", 1, "고")]
    [InlineData("ㄱㅏㄴㅏ", 3, "")]           // a committed syllable goes whole
    [InlineData("", 1, "")]
    public void Backspace_TakesOneStepBack(string keys, int times, string text)
    {
        var composer = Typed(keys);
        for (int i = 0; i < times; i++) composer.Backspace();

        Assert.Equal(text, composer.Text);
    }

    [Fact]
    public void Backspace_ThenTypingComposesOnTheRemainder()
    {
        var composer = Typed("ㄷㅏㄹㄱ");
        composer.Backspace();
        composer.Input('ㅁ');

        Assert.Equal("닮", composer.Text);
    }
}
