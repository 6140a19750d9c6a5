/*
 * Checks the rated-range lookup: a model string it knows fills the limit arrays with a positive CC
 * maximum, and an unknown one returns false.
 */
using VeltaRia;
using Xunit;

public class RatedTests
{
    [Fact]
    public void KnownModelGivesItsRange_UnknownModelIsRefused()
    {
        var rated = new DRAVEVIK_Rated_cls();
        var min = new double[LdDat_cls.LIMIT_MAX];
        var max = new double[LdDat_cls.LIMIT_MAX];
        Assert.True(rated.Set_RatedRange("DRAVEVIK182-351", ref min, ref max, 1));
        Assert.True(max[LdDat_cls.LIMIT_CC] > 0);
        Assert.False(rated.Set_RatedRange("NOSUCH-1", ref min, ref max, 1));
    }
}
