/*
 * Checks that New builds a puzzle for several size, difficulty and target choices. Its solution
 * must fill a grid of that size with values from 0 to the target, with every row and column
 * summing to the target. The file also checks that the daily challenge for a size has one solution
 * and comes back identical after another size's challenge has been played.
 */
using System.Linq;
using Xunit;

namespace SumGrid.Tests
{
    public class GenerationTests
    {
        /// <summary>
        /// Reads the grid after Solve, so every cell holds a number; row i and column i are summed
        /// in the same pass.
        /// </summary>
        private static void AssertSolution(FormDriver driver, int size, int target)
        {
            var values = driver.Values();
            Assert.Equal(size, driver.Size);
            Assert.All(values.Cast<int>(), v => Assert.InRange(v, 0, target));
            for (var i = 0; i < size; i++)
            {
                Assert.Equal(target, Enumerable.Range(0, size).Sum(j => values[i, j]));
                Assert.Equal(target, Enumerable.Range(0, size).Sum(j => values[j, i]));
            }
        }

        [Fact]
        public void NewMakesASolvablePuzzleOfTheChosenSizeDifficultyAndTarget()
        {
            using (var driver = new FormDriver())
            {
                // The cases range from 3x3 to 10x10 and include targets of 50 and 1000, with each
                // choice made before New is clicked.
                foreach (var (size, difficulty, target) in new[] { (5, "Easy", 100), (3, "Hard", 100), (7, "Expert", 50), (10, "Medium", 1000) })
                {
                    driver.Combo(0).SelectedItem = size.ToString();
                    driver.Combo(1).SelectedItem = difficulty;
                    driver.Combo(2).SelectedItem = target.ToString();
                    driver.Click("New");
                    Assert.Equal($"Puzzle Generated ({difficulty})", driver.Label("Puzzle Generated"));
                    driver.Solve();
                    AssertSolution(driver, size, target);
                }
            }
        }

        [Fact]
        public void DailyChallengeAfterASizeChangeIsSolvableAndTheSameTwice()
        {
            using (var driver = new FormDriver())
            {
                driver.Combo(0).SelectedItem = "4";
                driver.Click("Daily Challenge");
                var first = driver.Panel.Controls.OfType<System.Windows.Forms.TextBox>().Select(t => t.Text).ToList();
                Assert.Equal(new[] { "Number of Solutions: 1" }, driver.Click("Count Solutions"));
                driver.Solve();
                AssertSolution(driver, 4, 100);

                driver.Combo(0).SelectedItem = "3";
                driver.Click("Daily Challenge");
                driver.Solve();
                AssertSolution(driver, 3, 100);

                driver.Combo(0).SelectedItem = "4";
                driver.Click("Daily Challenge");
                // Back at size 4, the challenge must repeat the first one's cell texts, both the
                // givens and the blanks.
                Assert.Equal(first, driver.Panel.Controls.OfType<System.Windows.Forms.TextBox>().Select(t => t.Text));
            }
        }
    }
}
