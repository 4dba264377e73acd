using System.IO;
using System.Linq;
using Xunit;

namespace SumGrid.Tests
{
    public class CheckTests
    {
        [Fact]
        public void ASolvedGridIsCorrectAndScoresInTheProfileAchievementsAndLeaderboard()
        {
            using (var driver = new FormDriver())
            {
                driver.Solve();
                var messages = driver.Click("Check");

                Assert.Contains(messages, m => m.EndsWith("First Win"));
                Assert.Contains(messages, m => m.EndsWith("Perfect Game"));
                var correct = messages.Last().Split('\n').Select(l => l.Trim()).ToList();
                Assert.Equal("Correct!", correct[0]);
                var score = int.Parse(correct[2].Substring("Score: ".Length));
                Assert.InRange(score, 990, 1000);
                Assert.StartsWith($"Score: {score}  (Hints: 0, Mistakes: 0)", driver.Label("Score:"));

                var profile = driver.Label("PLAYER PROFILE");
                Assert.Contains("Games Won: 1", profile);
                Assert.Contains("Achievements: First Win", profile);
                Assert.Equal(new[] { $"Player|{score}|{1000 - score}" }, File.ReadAllLines(Path.Combine(driver.Folder, "leaderboard.dat")));
            }
        }
    }
}
