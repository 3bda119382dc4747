/*
 * Xunit tests that pin the text PUtils produces for cooldowns, clock times, percents, signed
 * numbers and Roman numerals, and how it rounds.
 */
using Xunit;

public class UtilsTests
{
	[Theory]
	[InlineData(3903, false, false, "1h 05m")]
	[InlineData(3903, true, false, "1h 05m 03s")]
	[InlineData(7200, false, true, "2h")]
	[InlineData(-5, false, false, "0s")]
	public void CooldownToStringShowsTheLargestUnits(long seconds, bool precise, bool asDuration, string expected)
	{
		Assert.Equal(expected, PUtils.CooldownToString(seconds, precise, asDuration));
	}

	[Fact]
	public void ClockFormatsPadEveryNumber()
	{
		Assert.Equal("05:03", PUtils.CooldownToMinSecString(303));
		Assert.Equal("01:05:03", PUtils.CooldownToThreeNumbers(3903));
	}

	[Fact]
	public void PercentOutputRoundsTheFractionToAWholePercent()
	{
		// The float sum may not equal 0.5 exactly, so this checks that the output still rounds to
		// 50%.
		Assert.Equal("50%", PUtils.PercentOutput(0.2f + 3 * 0.1f));
	}

	[Fact]
	public void SignedIntMarksGainsOnly()
	{
		Assert.Equal("+5", 5.SignedInt());
		Assert.Equal("-3", PUtils.SignedInt(-3));
	}

	[Fact]
	public void ToRomanUsesSubtractiveDigits()
	{
		Assert.Equal("MCMXCIV", 1994.ToRoman());
	}

	[Fact]
	public void RoundToRounderKeepsTwoSignificantDigits()
	{
		// Keeping two significant digits turns 1487 into 15 hundreds, so 1500 is expected.
		Assert.Equal(1500, PUtils.RoundToRounder(1487));
		Assert.Equal(23, PUtils.RoundToRounder(23));
	}
}
