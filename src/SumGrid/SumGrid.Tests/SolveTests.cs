/*
 * Checks that the clock runs while a puzzle is open, and that Solve fills the grid, brings every
 * total to 100 and stops the clock.
 */
using System.Linq;
using Xunit;

namespace SumGrid.Tests
{
    public class SolveTests
    {
        [Fact]
        public void TheTimerAdvancesUntilSolveFillsTheGrid()
        {
            using (var driver = new FormDriver())
            {
                driver.Wait(1200);
                Assert.NotEqual("Time: 00:00", driver.Label("Time:"));

                driver.Solve();
                // Totals 0–2 are the rows, shown against the target; totals 3–5 are the columns,
                // shown as a bare sum.
                Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(i < 3 ? "100 / 100" : "100", driver.Total(i)));
                Assert.Equal("Progress: 100%", driver.Label("Progress:"));
                var time = driver.Label("Time:");
                driver.Wait(1200);
                Assert.Equal(time, driver.Label("Time:"));
            }
        }
    }
}
