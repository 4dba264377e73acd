/*
 * Drives six Hint clicks over one wrong cell and one empty cell. It checks that each click gives
 * the next level, that the last two levels reveal the empty cell and then the wrong one, and that
 * Expert turns hints off.
 */
using System.Linq;
using Xunit;

namespace SumGrid.Tests
{
    public class HintTests
    {
        [Fact]
        public void HintsComeInLevelsThatCostPointsAndNoneInExpert()
        {
            using (var driver = new FormDriver())
            {
                var cells = driver.Editable;
                var wrong = cells[0];
                var right = driver.Need(wrong);
                var empty = driver.Need(cells[1]);
                wrong.Text = (right + 1).ToString();

                // Each click moves to the next level; the level 4 hint says -1 because the wrong
                // entry pushes row 1 one over.
                var hints = Enumerable.Range(0, 6).Select(i => driver.Click("Hint").Single()).ToList();

                Assert.Equal(new[]
                {
                    "Level 1 Hint:\nFocus on Row 2.",
                    "Level 2 Hint:\nCell (1,2) may be incorrect.",
                    $"Level 3 Hint:\nCell (2,1) is between {empty - 5} and {empty + 5}.",
                    "Level 4 Hint:\nRow 1 needs -1 more.",
                    "Level 5 Hint:\nRevealed Cell (2,1)",
                    "Advanced Hint:\nRevealed Cell (1,2)"
                }, hints);
                Assert.Equal(empty.ToString(), cells[1].Text);
                Assert.Equal(right.ToString(), wrong.Text);
                Assert.Equal("Hints Used: 6", driver.Label("Hints Used:"));

                var won = driver.Win();
                // The six levels cost 25, 50, 75, 100, 150 and 200, which is 600 points in all.
                Assert.Equal(1000 - int.Parse(won["Seconds"]) - (25 + 50 + 75 + 100 + 150 + 200), int.Parse(won["Score"]));

                driver.Combo(1).SelectedItem = "Expert";
                driver.Click("New");
                Assert.Equal(new[] { "Hints disabled in Expert mode." }, driver.Click("Hint"));
            }
        }
    }
}
