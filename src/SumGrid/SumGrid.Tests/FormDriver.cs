/*
 * Gives tests a live Form1 to drive. Each driver points the current directory at its own folder so
 * the game's files land there, can reseed the game's random source, and then finds controls by
 * their text, position or order. Clicks go through Run, whose timer reads and closes the message
 * boxes an action opens and answers its file dialogs. Tests run one at a time because the current
 * directory and the open forms are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SumGrid.Tests
{
    // Drives a real Form1 from a fresh working directory, as ../shared/NOTES.md describes.
    public class FormDriver : IDisposable
    {
        public readonly _100.Form1 Form;
        public readonly string Folder;

        // A seeded form starts again on the puzzle that Random(0) makes, so that a test knows its cells.
        public FormDriver(string folder = null, bool seeded = true)
        {
            // Passing an earlier driver's Folder reopens the files that driver's form wrote, as a
            // second start of the program would.
            Folder = folder ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Environment.CurrentDirectory = Folder;
            Form = new _100.Form1();
            Form.Show();
            Form.Activate();
            if (seeded)
            {
                // The private rnd field is replaced before New is clicked, so the puzzle that New
                // builds is the same every time.
                typeof(_100.Form1).GetField("rnd", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, new Random(0));
                ((Button)Find("New")).PerformClick();
            }
            Application.DoEvents();
        }

        public Control Find(string text) => Form.Controls.Cast<Control>().First(c => c.Text == text);

        public string Label(string start) => Form.Controls.OfType<Label>().First(l => l.Text.StartsWith(start)).Text;

        /// <summary>
        /// Combos are counted left to right; the tests use 0 for size, 1 for difficulty, 2 for
        /// target and 3 for theme.
        /// </summary>
        public ComboBox Combo(int index) => Form.Controls.OfType<ComboBox>().OrderBy(c => c.Left).ElementAt(index);

        public Panel Panel => Form.Controls.OfType<Panel>().First();

        public int Size => (int)Math.Sqrt(Panel.Controls.OfType<TextBox>().Count());

        /// <summary>
        /// Cells are in row-major order: in a 4x4 grid, Cell(1,2) is the seventh text box, at index
        /// 6.
        /// </summary>
        public TextBox Cell(int row, int col) => Panel.Controls.OfType<TextBox>().ElementAt(row * Size + col);

        public List<TextBox> Editable => Panel.Controls.OfType<TextBox>().Where(t => !t.ReadOnly).ToList();

        // The live totals beside the grid: the rows' first, then the columns'.
        public string Total(int index) => Panel.Controls.OfType<Label>().ElementAt(index).Text;

        // What a cell must hold for its row to reach 100, where it is the row's only empty cell.
        public int Need(TextBox cell) => 100 - int.Parse(Total(Panel.Controls.IndexOf(cell) / Size).Split(' ')[0]);

        public int[,] Values()
        {
            var values = new int[Size, Size];
            for (var r = 0; r < Size; r++)
                for (var c = 0; c < Size; c++)
                    values[r, c] = int.Parse(Cell(r, c).Text);
            return values;
        }

        // Runs an action, closes each message box it opens and answers its file dialogs with the paths given.
        public List<string> Run(Action action, params string[] paths)
        {
            var messages = new List<string>();
            var answers = new Queue<string>(paths);
            // Message boxes are modal, so action does not return until they close; this timer
            // ticks inside their message loop and closes them.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                {
                    // A form with a private msgbox_text field is taken as a message box: its text
                    // is kept in the order it appeared, and the form is closed.
                    var field = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field != null)
                    {
                        messages.Add((string)field.GetValue(open));
                        open.Close();
                    }
                    else if (open.GetType().Name == "DialogForm")
                    {
                        var controls = All(open).ToList();
                        // The first empty combo box takes the next queued path; opening more
                        // dialogs than there are paths makes Dequeue throw.
                        controls.OfType<ComboBox>().First(c => c.Text == "").Text = answers.Dequeue();
                        controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                Application.DoEvents();
            }
            finally
            {
                // Disposing the timer in finally stops its ticks even when the action throws.
                timer.Dispose();
            }
            return messages;
        }

        public List<string> Click(string text, params string[] paths) => Run(((Button)Find(text)).PerformClick, paths);

        public void Solve() => Click("Solve");

        // Types the solution into every cell, as a player would.
        public void Answer()
        {
            foreach (var cell in Panel.Controls.OfType<TextBox>())
                cell.Text = cell.Tag.ToString();
        }

        // Answers the grid and checks it: the lines of the "Correct!" message by their names, and the score's seconds.
        public Dictionary<string, string> Win()
        {
            Answer();
            var lines = Click("Check").Last().Split('\n');
            Assert.Equal("Correct!", lines[0]);
            // Splitting into at most two parts keeps a value that contains ": " whole; each line
            // after the first must name a distinct entry, or ToDictionary throws.
            var won = lines.Skip(1).Select(l => l.Split(new[] { ": " }, 2, StringSplitOptions.None)).ToDictionary(p => p[0], p => p[1]);
            // Time is shown as mm:ss, so "00:" is put in front to parse it as hh:mm:ss; for
            // example, "01:05" gives 65.
            won["Seconds"] = ((int)TimeSpan.Parse("00:" + won["Time"]).TotalSeconds).ToString();
            return won;
        }

        /// <summary>
        /// Pumps messages while waiting so that the form's own timers keep ticking; Thread.Sleep
        /// alone would block them.
        /// </summary>
        public void Wait(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public void Dispose()
        {
            // The form's timers are not its components: stop them, or they tick on its disposed cells.
            foreach (var field in typeof(_100.Form1).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(Timer)))
                ((Timer)field.GetValue(Form)).Dispose();
            // Closing goes through Run so that any message box the close raises is dismissed
            // instead of blocking.
            Run(Form.Close);
            Form.Dispose();
        }
    }
}
