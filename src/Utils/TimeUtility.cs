/*
 * Appends one of three word forms to a number based on its last digits: the second form for
 * endings 2 to 4, the first for endings of 1, and the third for everything else, including any
 * number whose tens digit is 1. For example, 21 gets oneSfx, 3 gets twoSfx, and 11 or 112 get
 * fiveSfx.
 */
using System;
using System.Linq;

namespace BetterInfoUI.Utils;

public class TimeUtility
{
    public static string GetNumWithTextSuffix(
        long num,
        string oneSfx,
        string twoSfx,
        string fiveSfx,
        string sep = " ")
    {
        string Result(long number, string text)
        {
            return $"{number}{sep}{text}";
        }

        // Reversing the digits puts the last digit at index 0 and the tens digit at index 1.
        var reversed = new string(num.ToString().Reverse().ToArray());

        if (reversed.Length > 1 && reversed[1] == '1')
        {
            return Result(num, fiveSfx);
        }

        return reversed[0] switch
        {
            '1' => Result(num, oneSfx),
            '2' or '3' or '4' => Result(num, twoSfx),
            _ => Result(num, fiveSfx)
        };
    }
}
