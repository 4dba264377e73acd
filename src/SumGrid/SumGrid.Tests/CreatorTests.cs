/*
 * Tests the puzzle creator. A 4x4 grid is typed in, two of its cells are locked by double-click,
 * and Save Custom writes the size, the target and each cell's value and lock flag. Saving is
 * refused outside the creator, or when any row or column misses the target.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SumGrid.Tests
{
    public class CreatorTests
    {
        [Fact]
        public void ACustomPuzzleIsSavedAtTheChosenSizeWithItsLockedCells()
        {
            using (var driver = new FormDriver())
            {
                driver.Combo(3).SelectedItem = "Forest";
                driver.Combo(0).SelectedItem = "4";
                driver.Click("Create Puzzle");
                // Every row and column of this grid adds to 100; for example, the first row is
                // 40+30+30+0.
                var values = new[] { 40, 30, 30, 0, 30, 40, 0, 30, 30, 0, 40, 30, 0, 30, 30, 40 };
                for (var i = 0; i < 16; i++)
                    driver.Cell(i / 4, i % 4).Text = values[i].ToString();
                foreach (var cell in new[] { driver.Cell(1, 1), driver.Cell(2, 2) })
                {
                    cell.Select();
                    // OnDoubleClick is protected, so it is invoked through reflection; locking
                    // (1,1) and (2,2) sets flat indexes 5 and 10.
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cell, new object[] { EventArgs.Empty });
                }
                driver.Cell(0, 0).Select();

                var path = Path.Combine(driver.Folder, "mine.cpz");
                Assert.Empty(driver.Click("Save Custom", path));
                // Cells follow in row-major order as "value,True" or "value,False", the form that
                // bool.ToString gives.
                var expected = new[] { "4", "100" }.Concat(values.Select((v, i) => $"{v},{i == 5 || i == 10}"));
                Assert.Equal(expected, File.ReadAllLines(path));
                Assert.Equal(new[] { "Number of Solutions: 0" }, driver.Click("Count Solutions"));
            }
        }

        [Fact]
        public void SaveCustomNeedsTheCreatorAndRowsAndColumnsOnTarget()
        {
            using (var driver = new FormDriver())
            {
                Assert.Equal(new[] { "Enable Puzzle Creator first." }, driver.Click("Save Custom"));
                driver.Click("Create Puzzle");
                for (var i = 0; i < 9; i++)
                    driver.Cell(i / 3, i % 3).Text = "30";
                Assert.Equal(new[] { "Rows and columns must equal 100" }, driver.Click("Save Custom"));
            }
        }
    }
}
