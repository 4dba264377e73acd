/*
 * Exercises the Check button. A fully answered grid wins only once and is recorded in the profile,
 * the achievements and the leaderboard. An empty cell, an out-of-range value and a wrong row or
 * column are each refused, and a wrong row is reported before a wrong column. Refused checks raise
 * the mistake count that the later win's score is charged for.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SumGrid.Tests
{
    public class CheckTests
    {
        [Fact]
        public void ASolvedGridIsCorrectAndScoresInTheProfileAchievementsAndLeaderboardOnce()
        {
            using (var driver = new FormDriver())
            {
                driver.Answer();
                var messages = driver.Click("Check");

                Assert.Contains(messages, m => m.EndsWith("First Win"));
                Assert.Contains(messages, m => m.EndsWith("Perfect Game"));
                // The last message is the win report, and its third line reads "Score: N".
                var correct = messages.Last().Split('\n').Select(l => l.Trim()).ToList();
                Assert.Equal("Correct!", correct[0]);
                var score = int.Parse(correct[2].Substring("Score: ".Length));
                // With no hints or mistakes the score is 1000 less the elapsed seconds, so a quick
                // test lands between 990 and 1000.
                Assert.InRange(score, 990, 1000);
                Assert.StartsWith($"Score: {score}  (Hints: 0, Mistakes: 0)", driver.Label("Score:"));

                var profile = driver.Label("PLAYER PROFILE");
                Assert.Contains("Games Won: 1", profile);
                Assert.Contains("Achievements: First Win", profile);
                // The third field equals the elapsed seconds, which here is 1000 minus the score.
                Assert.Equal(new[] { $"Player|{score}|{1000 - score}" }, File.ReadAllLines(Path.Combine(driver.Folder, "leaderboard.dat")));

                // Neither a second Check nor a Check after Solve is another win.
                Assert.Equal(new[] { "Correct!" }, driver.Click("Check"));
                driver.Click("New");
                driver.Solve();
                Assert.Equal(new[] { "Correct!" }, driver.Click("Check"));
                driver.Click("Player Profile");
                Assert.Contains("Games Won: 1", driver.Label("PLAYER PROFILE"));
                Assert.Single(File.ReadAllLines(Path.Combine(driver.Folder, "leaderboard.dat")));
            }
        }

        [Fact]
        public void CheckRefusesAnEmptyCellAValueOutOfRangeAndAWrongRowOrColumnAndCountsTheMistakes()
        {
            using (var driver = new FormDriver())
            {
                Assert.Equal(new[] { "Invalid number detected." }, driver.Click("Check"));

                driver.Answer();
                var first = driver.Cell(0, 0);
                var second = driver.Cell(0, 1);
                var value = int.Parse(first.Text);
                first.Text = "101";
                // Coordinates in messages are 1-based, so the grid's top-left cell is (1,1).
                Assert.Equal(new[] { "Cell (1,1) must contain a value between 0 and 100." }, driver.Click("Check"));
                first.Text = (value + 1).ToString();
                // One over in the top-left cell breaks both row 1 and column 1, but only the row
                // is reported.
                Assert.Equal(new[] { "Row 1 <> 100" }, driver.Click("Check"));
                second.Text = (int.Parse(second.Text) - 1).ToString();
                // Taking one from the next cell in the row restores row 1 and leaves column 1 one
                // over and column 2 one under; the first failing column is named.
                Assert.Equal(new[] { "Column 1 <> 100" }, driver.Click("Check"));

                var won = driver.Win();
                Assert.Equal("2", won["Mistakes"]);
                // Each counted mistake costs 25 points, so the score is 1000 minus the seconds
                // minus 2 × 25.
                Assert.Equal(1000 - int.Parse(won["Seconds"]) - 2 * 25, int.Parse(won["Score"]));
            }
        }
    }
}
