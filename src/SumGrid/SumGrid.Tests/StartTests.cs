using Xunit;

namespace SumGrid.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheProgramStartsWithTheFirstEasyPuzzle()
        {
            using (var driver = new FormDriver())
            {
                Assert.Equal("Puzzle Generated (Easy)", driver.Label("Puzzle Generated"));
                Assert.Equal(3, driver.Size);
                Assert.Equal("100", driver.Combo(2).Text);
            }
        }
    }
}
