/*
 * Rule checks that need no loaded game: Russian word forms chosen by a number's last digits, and a
 * circular buffer keeping the newest items.
 */
using System.Linq;
using BetterInfoUI.Common;
using BetterInfoUI.Utils;
using Xunit;

public sealed class RuleTests
{
    /// <summary>
    /// 21 takes the first form, 104 (last digit 4) the second, 13 and 5 the third.
    /// </summary>
    [Theory]
    [InlineData(21, "21 год")]
    [InlineData(104, "104 года")]
    [InlineData(13, "13 лет")]
    [InlineData(5, "5 лет")]
    public void Word_forms_follow_the_last_digits(long number, string expected) =>
        Assert.Equal(expected, TimeUtility.GetNumWithTextSuffix(number, "год", "года", "лет"));

    [Fact]
    public void A_wrapped_circular_buffer_gives_the_newest_items_oldest_first()
    {
        var buffer = new CircularBuffer<int>(3);
        foreach (var item in Enumerable.Range(1, 5)) buffer.Add(item);
        // Capacity 3 after adding 1 to 5 keeps 3, 4, 5, with index 0 the oldest.
        Assert.Equal([3, 4, 5], Enumerable.Range(0, buffer.Count).Select(i => buffer[i]));
    }
}
