/*
 * Checks that a start without reseeding opens an Easy 3x3 puzzle with target 100, and that two
 * such starts make different puzzles.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SumGrid.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheProgramStartsWithAnEasyPuzzleOfItsOwn()
        {
            using (var driver = new FormDriver(seeded: false))
            using (var other = new FormDriver(seeded: false))
            {
                Assert.Equal("Puzzle Generated (Easy)", driver.Label("Puzzle Generated"));
                Assert.Equal(3, driver.Size);
                Assert.Equal("100", driver.Combo(2).Text);
                // Comparing the solution tags together with the read-only flags catches a
                // difference in either the answers or the givens.
                Assert.NotEqual(driver.Panel.Controls.OfType<TextBox>().Select(t => (t.Tag, t.ReadOnly)), other.Panel.Controls.OfType<TextBox>().Select(t => (t.Tag, t.ReadOnly)));
            }
        }
    }
}
