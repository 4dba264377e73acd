/*
 * Checks the three assistant buttons against the seeded 3x3 puzzle. Each test first puts one right
 * entry and one wrong entry in the first two editable cells and leaves the third empty. It then
 * reads, through FormDriver, the analyzer's text report, the mistake locator's message and
 * highlight, and the heat map's legend and cell colours.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace SumGrid.Tests
{
    public class AssistantTests
    {
        [Fact]
        public void TheAnalyzerReportsOnThePuzzleOnScreen()
        {
            using (var driver = new FormDriver())
            {
                var cells = driver.Editable;
                // Need assumes the cell is its row's only empty one, so this entry brings the row
                // to exactly 100.
                cells[0].Text = driver.Need(cells[0]).ToString();
                // One more than needed makes this entry wrong by one; Need is evaluated before the
                // text changes the row's total.
                cells[1].Text = (driver.Need(cells[1]) + 1).ToString();

                var report = driver.Click("Puzzle Analyzer").Single();
                Assert.Contains("Board Size: 3x3\nTarget Sum: 100\n\nEmpty Cells: 1\nCorrect Entries: 1\nIncorrect Entries: 1\nCompletion: 33%", report);
                Assert.Contains("Rows Completed: 1/3\nColumns Completed: 2/3\n\nUnique Solution: Yes", report);
                Assert.Contains("Detected Mistakes: 1", report);
            }
        }

        [Fact]
        public void TheMistakeLocatorNamesAWrongEntry()
        {
            using (var driver = new FormDriver())
            {
                var cells = driver.Editable;
                cells[0].Text = driver.Need(cells[0]).ToString();
                Assert.Equal(new[] { "No obvious mistakes found." }, driver.Click("Mistake Locator"));

                cells[1].Text = (driver.Need(cells[1]) + 1).ToString();
                Assert.Equal(new[] { "Possible mistake near Row 2, Column 1" }, driver.Click("Mistake Locator"));
                Assert.Equal(Color.Gold, cells[1].BackColor);
            }
        }

        [Fact]
        public void TheHeatMapColoursCellsByStateAndShowsItsLegend()
        {
            using (var driver = new FormDriver())
            {
                var cells = driver.Editable;
                cells[0].Text = driver.Need(cells[0]).ToString();
                cells[1].Text = (driver.Need(cells[1]) + 1).ToString();

                Assert.StartsWith("Heat Map Generated\n\nGreen = Solved", driver.Click("Heat Map").Single());
                Assert.Equal(new[] { Color.LightGreen, Color.OrangeRed, Color.Gold }, cells.Select(c => c.BackColor));
                // Cell(0,0) comes before the first editable cell in row-major order, so it is a
                // given and keeps its own colour.
                Assert.Equal(Color.LightYellow, driver.Cell(0, 0).BackColor);
            }
        }
    }
}
