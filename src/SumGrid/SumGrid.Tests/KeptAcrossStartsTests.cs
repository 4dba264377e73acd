/*
 * Checks what survives a restart: a second driver opened on the first one's folder must find the
 * chosen theme, the player profile with its achievements, and the leaderboard. The profile is read
 * only after the first driver is disposed, since it is written when the form closes. The
 * leaderboard test seeds its file by hand between two starts.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace SumGrid.Tests
{
    public class KeptAcrossStartsTests
    {
        [Fact]
        public void AChosenThemeRepaintsTheFormAndTheNextStartRestoresIt()
        {
            string folder;
            using (var driver = new FormDriver())
            {
                folder = driver.Folder;
                driver.Combo(3).SelectedItem = "Ocean";
                Assert.Equal(Color.LightBlue, driver.Form.BackColor);
                Assert.Equal(Color.LightSkyBlue, driver.Panel.Controls.OfType<System.Windows.Forms.TextBox>().First(t => t.ReadOnly).BackColor);
                // theme.cfg holds just the theme's name, and it is written as soon as the choice
                // is made.
                Assert.Equal("Ocean", File.ReadAllText(Path.Combine(folder, "theme.cfg")));
            }

            using (var driver = new FormDriver(folder))
            {
                Assert.Equal("Ocean", driver.Combo(3).Text);
                Assert.Equal(Color.LightBlue, driver.Form.BackColor);
            }
        }

        [Fact]
        public void TheProfileAndItsAchievementsAreWrittenOnCloseAndShownAtTheNextStart()
        {
            string folder;
            string score;
            string seconds;
            using (var driver = new FormDriver())
            {
                folder = driver.Folder;
                var won = driver.Win();
                score = won["Score"];
                seconds = won["Seconds"];
            }
            // After one won game both score fields hold that score, and the achievements are
            // joined by commas without spaces.
            Assert.Equal(new[] { "Player", "1", "1", score, score, seconds, "First Win,Speed Runner,Perfect Game" }, File.ReadAllLines(Path.Combine(folder, "playerprofile.dat")));

            using (var driver = new FormDriver(folder))
            {
                var profile = driver.Click("Player Profile").Single();
                Assert.Contains("Games Played: 1\nGames Won: 1\nWin Rate: 100.0%\nBest Score: " + score + "\nAverage Score: " + score, profile);
                Assert.Contains("Achievements: First Win, Speed Runner, Perfect Game", profile);
            }
        }

        [Fact]
        public void TheLeaderboardKeepsTheTopTenByScoreThenTime()
        {
            string folder;
            using (var driver = new FormDriver())
            {
                folder = driver.Folder;
                // This first start only confirms an empty board; the file is written afterwards,
                // before the second start reads it.
                Assert.Equal(new[] { "No scores recorded yet." }, driver.Click("Leaderboard"));
            }
            var file = Path.Combine(folder, "leaderboard.dat");
            // Ten entries already fill the board, so J, the lowest at 50, is the one that a new
            // high score should push out.
            File.WriteAllLines(file, new[] { "A|500|30", "B|500|20", "C|900|10", "D|300|5", "E|200|5", "F|150|5", "G|120|5", "H|110|5", "I|100|5", "J|50|5" });

            using (var driver = new FormDriver(folder))
            {
                var won = driver.Win();
                var board = driver.Click("Leaderboard").Single().Split('\n');
                // Equal scores are ordered by the shorter time, so B (20 s) comes before A (30 s);
                // the final empty string comes from the closing newline of the text.
                Assert.Equal(new[]
                {
                    "TOP 10 SCORES",
                    "",
                    $"1. Player  Score: {won["Score"]}  Time: {won["Time"]}",
                    "2. C  Score: 900  Time: 00:10",
                    "3. B  Score: 500  Time: 00:20",
                    "4. A  Score: 500  Time: 00:30",
                    "5. D  Score: 300  Time: 00:05",
                    "6. E  Score: 200  Time: 00:05",
                    "7. F  Score: 150  Time: 00:05",
                    "8. G  Score: 120  Time: 00:05",
                    "9. H  Score: 110  Time: 00:05",
                    "10. I  Score: 100  Time: 00:05",
                    ""
                }, board);
                // The file is cut back to ten lines after the new score is added.
                Assert.Equal(10, File.ReadAllLines(file).Length);
            }
        }
    }
}
