/*
 * Round-trips a game through Save and Load. A 3x3 game's cells, read-only flags, difficulty,
 * theme, hint count, timer and mistake count replace those of a 5x5 Hard game started after it. A
 * 4x4 save also loads over a 3x3 board, and a file that is not a save is refused with a message.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SumGrid.Tests
{
    public class SaveLoadTests
    {
        [Fact]
        public void ASavedGameLoadsBackWholeAndAFileThatIsNotASaveIsRefused()
        {
            using (var driver = new FormDriver())
            {
                driver.Combo(3).SelectedItem = "Purple";
                driver.Click("Hint");
                var wrong = driver.Editable[0];
                wrong.Text = (driver.Need(wrong) + 1).ToString();
                Assert.Equal(new[] { "Row 1 <> 100" }, driver.Click("Check"));
                // Waiting just over a second makes the saved time non-zero, so restoring it is
                // visible.
                driver.Wait(1100);
                var save = Path.Combine(driver.Folder, "game.sav");
                Assert.Empty(driver.Click("Save", save));
                var cells = driver.Panel.Controls.OfType<TextBox>().Select(t => (t.Text, t.ReadOnly)).ToList();
                // The seventh line of the save holds the elapsed seconds; formatting the label as
                // 00:ss assumes the time is under a minute.
                var time = "Time: 00:" + int.Parse(File.ReadAllLines(save)[6]).ToString("00");

                driver.Combo(0).SelectedItem = "5";
                driver.Combo(1).SelectedItem = "Hard";
                driver.Combo(3).SelectedItem = "Classic";
                driver.Click("New");
                Assert.Empty(driver.Click("Load", save));

                Assert.Equal("Complete Game State Loaded", driver.Label("Complete Game State"));
                Assert.Equal(cells, driver.Panel.Controls.OfType<TextBox>().Select(t => (t.Text, t.ReadOnly)));
                Assert.Equal("Easy", driver.Combo(1).Text);
                Assert.Equal("Purple", driver.Combo(3).Text);
                Assert.Equal("Hints Used: 1", driver.Label("Hints Used:"));
                Assert.Equal(time, driver.Label("Time:"));
                var won = driver.Win();
                Assert.Equal("1", won["Mistakes"]);
                // The score is charged 25 for the one level-1 hint and 25 for the one refused
                // check.
                Assert.Equal(1000 - int.Parse(won["Seconds"]) - 25 - 25, int.Parse(won["Score"]));

                // A larger board in another theme loads over a smaller one.
                driver.Combo(0).SelectedItem = "4";
                driver.Click("New");
                var large = Path.Combine(driver.Folder, "large.sav");
                Assert.Empty(driver.Click("Save", large));
                driver.Combo(0).SelectedItem = "3";
                driver.Combo(3).SelectedItem = "Ocean";
                driver.Click("New");
                Assert.Empty(driver.Click("Load", large));
                Assert.Equal(4, driver.Size);
                // The theme stays Purple because the 4x4 save was made while Purple was set.
                Assert.Equal("Purple", driver.Combo(3).Text);

                var other = Path.Combine(driver.Folder, "other.sav");
                File.WriteAllText(other, "not a save");
                Assert.StartsWith("Failed to load save.", driver.Click("Load", other).Single());
            }
        }
    }
}
