/*
 * With notes mode on, text such as "1,2" stays in a cell when focus leaves it, and no message
 * appears. With notes mode off, a value over 100 is refused and focus stays on the cell.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SumGrid.Tests
{
    public class NotesTests
    {
        [Fact]
        public void ANoteStaysInItsCellAndANumberOutOfRangeIsStillRefused()
        {
            using (var driver = new FormDriver())
            {
                var cells = driver.Panel.Controls.OfType<TextBox>().Where(t => !t.ReadOnly).ToList();
                var notes = (Button)driver.Find("Notes Mode: OFF");
                // ProcessCmdKey is protected, so the N shortcut is sent through reflection with an
                // empty Message.
                typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(driver.Form, new object[] { new Message(), Keys.N });
                Assert.Equal("Notes Mode: ON", notes.Text);

                cells[0].Select();
                cells[0].Text = "1,2";
                Assert.Empty(driver.Run(() => cells[1].Select()));
                Assert.Equal("1,2", cells[0].Text);
                Assert.Same(cells[1], driver.Form.ActiveControl);

                notes.PerformClick();
                Assert.Equal("Notes Mode: OFF", notes.Text);
                cells[2].Select();
                cells[2].Text = "150";
                // Moving focus away is what triggers the check, which is why the refusal comes
                // from the Select.
                Assert.Equal(new[] { "Values must be between 0 and 100." }, driver.Run(() => cells[1].Select()));
                Assert.Same(cells[2], driver.Form.ActiveControl);
            }
        }
    }
}
