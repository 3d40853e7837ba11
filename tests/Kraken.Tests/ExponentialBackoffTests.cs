/*
 * Checks the backoff sequence: starting at 4 and doubling with a cap of 10, it yields 4, 8, 10, 10
 * while Current reads 16, and Reset returns Current to 4.
 */
using JALMELIO.Utility;
using Xunit;

public class ExponentialBackoffTests
{
    // BaseApplication waits by this sequence between reconnect attempts.
    [Fact]
    public void GrowsUntilMaxThenHoldsAndResets()
    {
        var backoff = new ExponentialBackoff(4f, 2f, 10f);
        Assert.Equal(new[] { 4f, 8f, 10f, 10f }, backoff.Take(4).ToArray());
        Assert.Equal(16f, backoff.Current);
        backoff.Reset();
        Assert.Equal(4f, backoff.Current);
        var unbounded = new ExponentialBackoff(1f, 3f);
        Assert.Equal(new[] { 1f, 3f, 9f, 27f }, unbounded.Take(4).ToArray());
    }
}
