/*
 * Checks that typing into cells at once updates the row and column totals and the progress and
 * solve-chance labels. It also checks that arrow keys move focus between cells without leaving the
 * grid.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SumGrid.Tests
{
    public class TypingTests
    {
        [Fact]
        public void TypingOrClearingACellUpdatesTheTotalsTheProgressAndTheSolveChance()
        {
            using (var driver = new FormDriver())
            {
                var cells = driver.Editable;
                var right = driver.Need(cells[0]);
                cells[0].Text = right.ToString();
                cells[1].Text = (driver.Need(cells[1]) + 1).ToString();

                Assert.Equal("100 / 100", driver.Total(0));
                Assert.Equal("101 / 100", driver.Total(1));
                // Total(4) is the total of the second column, which holds cells[0]; columns show a
                // bare sum.
                Assert.Equal((right + 7 + 33).ToString(), driver.Total(4));
                Assert.Equal("Progress: 33%", driver.Label("Progress:"));
                Assert.Equal("Solve Chance: 25%", driver.Label("Solve Chance:"));

                // The row total less cells[0]'s value is what remains once that cell is cleared.
                var before = int.Parse(driver.Total(0).Split(' ')[0]) - right;
                cells[0].Text = "";
                Assert.Equal($"{before} / 100", driver.Total(0));
                Assert.Equal("Solve Chance: 0%", driver.Label("Solve Chance:"));
            }
        }

        [Fact]
        public void ArrowKeysMoveBetweenCellsAndStopAtTheEdge()
        {
            using (var driver = new FormDriver())
            {
                var press = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                driver.Cell(0, 0).Focus();
                foreach (var (key, row, col) in new[] { (Keys.Right, 0, 1), (Keys.Down, 1, 1), (Keys.Left, 1, 0), (Keys.Up, 0, 0), (Keys.Up, 0, 0) })
                {
                    // OnKeyDown is protected, so each key is sent through reflection to whichever
                    // cell has focus; the last Up, on the top row, leaves focus where it is.
                    press.Invoke(driver.Form.ActiveControl, new object[] { new KeyEventArgs(key) });
                    Assert.Same(driver.Cell(row, col), driver.Form.ActiveControl);
                }
            }
        }
    }
}
