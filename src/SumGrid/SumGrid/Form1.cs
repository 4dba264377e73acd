/*
 * Runs an equal-sum number puzzle in one window: an N×N grid of text boxes in which every row and
 * every column must add up to a chosen target. GeneratePuzzle and GenerateDailyPuzzle rebuild the
 * grid, create a full solution, store each cell's answer in its Tag and reveal a random share of
 * cells as read-only clues. As the player types, per-cell event handlers recolor cells and refresh
 * the live totals, progress and solve-chance labels. Grid, FixedCells, Solution, BoardSize and
 * TargetSum are shared by almost every method, so BuildGrid must run before anything reads them.
 * Checking, hints, saving and analysis all read answers back from Tag, while the profile,
 * leaderboard and theme choice persist in small text files in the working directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace _100
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Hosts the grid cells plus the row and column total labels; BuildGrid clears it on every
        /// rebuild, and AutoScroll lets large boards scroll inside its fixed 575×600 area.
        /// </summary>
        private Panel pnl = new Panel();
        private ComboBox cboSize = new ComboBox();
        private Button btnNew = new Button(), btnCheck = new Button(), btnHint = new Button(), btnSolve = new Button();
        private Button btnSave = new Button(), btnLoad = new Button();
        private Label lblStatus = new Label();
        /// <summary>
        /// Cell boxes indexed [row, column]; BuildGrid replaces the whole array, and each box's Tag
        /// holds that cell's answer as an int once a puzzle is generated or loaded.
        /// </summary>
        private TextBox[,] Grid;
        /// <summary>
        /// True for clue cells the player can't edit; BuildGrid recreates it all false, then
        /// generation, loading or creator double-clicks set it, and nearly every coloring and
        /// scoring pass reads it.
        /// </summary>
        private bool[,] FixedCells;
        /// <summary>
        /// Side length of the current grid; loops use it instead of the arrays' own bounds, so it
        /// must match the size BuildGrid last built.
        /// </summary>
        private int BoardSize = 3;
        private ComboBox cboDifficulty = new ComboBox();
        /// <summary>
        /// Shared generator for normal puzzles and for the Random theme; daily puzzles use their
        /// own seeded instance so that they repeat.
        /// </summary>
        private readonly Random rnd = new Random();
        private Label lblTimer = new Label();
        /// <summary>
        /// Ticks once a second into UpdateTimer; its Enabled flag also serves as "puzzle still in
        /// play", which CheckPuzzle and SolvePuzzle read before counting a game.
        /// </summary>
        private System.Windows.Forms.Timer PuzzleTimer = new System.Windows.Forms.Timer();
        private int ElapsedSeconds = 0;
        private int HintsUsed = 0;
        private int MistakesMade = 0;
        private Label lblScore = new Label();
        private Button btnDaily = new Button();
        private const int CellSize = 50;
        /// <summary>
        /// The negative spacing makes neighbouring cells overlap by one pixel so their single-line
        /// borders merge, giving a cell pitch of 49 pixels.
        /// </summary>
        private const int CellSpacing = -1;
        private Label lblProgress = new Label();
        /// <summary>
        /// The sum every row and column must reach, and also the largest value accepted in one
        /// cell; it is read from cboTarget at generation and from the file on load.
        /// </summary>
        private int TargetSum = 100;
        private ComboBox cboTarget = new ComboBox();
        /// <summary>
        /// One label per row and one per column, indexed like the grid; UpdateLiveTotals writes
        /// their sums and colors them green on an exact match.
        /// </summary>
        private Label[] RowTotalLabels;
        private Label[] ColumnTotalLabels;

        private Button btnNotes = new Button();
        /// <summary>
        /// When set, cells accept digits, commas and spaces as pencil marks, numeric validation is
        /// skipped, and edited cells are drawn in small italic text.
        /// </summary>
        private bool NotesMode = false;
        /// <summary>
        /// Counts hint presses on the current puzzle and selects the next, stronger tier in
        /// HintPuzzle; every new puzzle resets it to 0.
        /// </summary>
        private int SmartHintLevel = 0;
        /// <summary>
        /// Points deducted by CalculateScore; each hint tier adds its own cost, from 25 for tier
        /// one up to 200 for each press past tier five.
        /// </summary>
        private int HintPenalty = 0;
        private Label lblHintCounter = new Label();
        private Button btnSolutions = new Button();
        /// <summary>
        /// Full answer grid for the current puzzle, filled alongside the cell Tags; creator mode
        /// replaces it with an all-zero grid.
        /// </summary>
        private int[,] Solution;
        /// <summary>
        /// Running totals over every puzzle generated this session, shown in lblStats by
        /// UpdateGeneratorStatistics.
        /// </summary>
        private int TotalPuzzlesGenerated = 0;
        private int TotalCellsRevealed = 0;
        private int TotalCellsHidden = 0;
        private double LastGenerationTime = 0;
        private Label lblStats = new Label();

        private Button btnCreatePuzzle = new Button();
        private Button btnSaveCustom = new Button();
        /// <summary>
        /// Toggled by the Create Puzzle button; while it is set, double-clicking a cell flips its
        /// clue flag, and Save Custom is allowed.
        /// </summary>
        private bool CustomCreatorMode = false;

        private ComboBox cboTheme = new ComboBox();

        /// <summary>
        /// Row and column of the focused cell; -1 means none, and HighlightSelectedRowColumn then
        /// stops after resetting the colors.
        /// </summary>
        private int HighlightRow = -1;
        private int HighlightCol = -1;
        private readonly Color RowColHighlightColor = Color.FromArgb(220, 235, 255);

        /// <summary>
        /// Drives the reveal animation: StartPuzzleFadeIn hides every cell and queues it in
        /// FadeCells, then each tick shows the next few cells, with FadeIndex as the cursor.
        /// </summary>
        private System.Windows.Forms.Timer FadeTimer = new System.Windows.Forms.Timer();
        private int FadeIndex = 0;
        private List<TextBox> FadeCells = new List<TextBox>();

        /// <summary>
        /// These are relative paths, so the theme, profile and leaderboard files are read and
        /// written in the process's current working directory.
        /// </summary>
        private const string ThemeSettingsFile = "theme.cfg";

        /// <summary>
        /// Lifetime player statistics, loaded from and saved to ProfileFile; GamesPlayed also rises
        /// when Solve is pressed on a running puzzle, so it can exceed GamesWon.
        /// </summary>
        private string PlayerName = "Player";
        private int GamesPlayed = 0;
        private int GamesWon = 0;
        private int TotalScore = 0;
        private int BestScore = 0;
        private int TotalTimePlayed = 0;
        private Label lblPlayerProfile = new Label();
        private Button btnProfile = new Button();
        private const string ProfileFile = "playerprofile.dat";
        /// <summary>
        /// Names of unlocked achievements; the set prevents duplicates, and the names are saved
        /// comma-joined, which round-trips because none of the names below contains a comma.
        /// </summary>
        private HashSet<string> Achievements = new HashSet<string>();

        /// <summary>
        /// Each of these strings is both the text shown and the form saved in the profile, so
        /// changing one leaves previously saved entries under the old text.
        /// </summary>
        private const string ACH_FIRST_WIN = "First Win";
        private const string ACH_PUZZLE_MASTER = "10 Wins";
        private const string ACH_SPEED_RUNNER = "Speed Runner";
        private const string ACH_PERFECT_GAME = "Perfect Game";

        private Button btnLeaderboard = new Button();
        private Button btnAnalyzer = new Button();
        private Label lblProbability = new Label();
        private Button btnHeatMap = new Button();

        /// <summary>
        /// Kept sorted by score descending, then by time ascending, and capped at ten entries by
        /// AddLeaderboardScore.
        /// </summary>
        private List<LeaderboardEntry> Leaderboard = new List<LeaderboardEntry>();
        private const string LeaderboardFile = "leaderboard.dat";

        private Button btnMistakeLocator = new Button();
        private Label lblPuzzleRating = new Label();

        /// <summary>
        /// The colors in effect, refreshed by ApplyTheme; until its first call every field is
        /// Color.Empty, so cell colors assigned before then are repainted when ApplyTheme runs.
        /// </summary>
        private ThemeInfo CurrentTheme;

        /// <summary>
        /// One leaderboard row, stored in the file as Player|Score|TimeSeconds.
        /// </summary>
        private struct LeaderboardEntry
        {
            public string Player;
            public int Score;
            public int TimeSeconds;
        }

        /// <summary>
        /// Groups the same values that SavePuzzle writes to a .sav file: the counters, the combo
        /// selections, the notes flag, and the per-cell text, clue flags and solution.
        /// </summary>
        private struct SaveGameState
        {
            public int BoardSize;
            public int TargetSum;
            public int HintsUsed;
            public int MistakesMade;
            public int HintPenalty;
            public int SmartHintLevel;
            public int ElapsedSeconds;
            public string Difficulty;
            public string Theme;
            public bool NotesMode;
            public string[,] GridText;
            public bool[,] FixedCells;
            public int[,] Solution;
        }

        /// <summary>
        /// One theme's color set as produced by GetTheme; ApplyTheme and the cell-coloring code
        /// read FixedCell and EditableCell from it.
        /// </summary>
        private struct ThemeInfo
        {
            public Color FormBack;
            public Color PanelBack;
            public Color FixedCell;
            public Color EditableCell;
            public Color ButtonBack;
            public Color LabelFore;
        }

        /// <summary>
        /// Builds every control in code and wires its handlers, restores the saved theme, generates
        /// a first 3×3 puzzle, and only then loads the profile and leaderboard. The order matters
        /// because generation reads the combo boxes and applies the theme, which both have to be
        /// set up first.
        /// </summary>
        public Form1()
        {
            Text = "SumGrid: The Equal-Sum Puzzle";
            Width = 912;
            Height = 680;
            Icon = My.Resources.Resources.grid;
            // Centers using the Width and Height assigned just above.
            CenterToScreen();
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Font = new Font("Consolas", 10);

            // The sizes are stored as strings; NewPuzzle and DailyChallenge convert the selected
            // text with Convert.ToInt32, so every item has to be a plain integer of at least 3.
            cboSize.Items.AddRange(new object[]
            {
            "3","4","5","6","7","8","9","10"
            });

            cboSize.SelectedIndex = 0;

            cboSize.Left = 10;
            cboSize.Top = 16;
            cboSize.Width = CellSize;
            cboSize.DropDownStyle = ComboBoxStyle.DropDownList;

            cboDifficulty.Items.AddRange(new object[]
            {
                "Easy","Medium","Hard","Expert"
            });

            cboDifficulty.SelectedIndex = 0;
            cboDifficulty.Left = 80;
            cboDifficulty.Top = 16;
            cboDifficulty.DropDownStyle = ComboBoxStyle.DropDownList;

            cboTarget.Items.AddRange(new object[]
            {
              "50","100","200","500","1000"
            });

            // Index 1 selects 100, which matches TargetSum's initial value.
            cboTarget.SelectedIndex = 1;
            cboTarget.Left = 220;
            cboTarget.Top = 16;
            cboTarget.Width = 70;
            cboTarget.DropDownStyle = ComboBoxStyle.DropDownList;

            btnNew.Text = "New";
            btnNew.Left = 220;
            btnNew.Top = 10;
            btnNew.AutoSize = true;

            btnDaily.Text = "Daily Challenge";
            btnDaily.Left = 744;
            btnDaily.Top = 98;
            btnDaily.Width = 140;
            btnDaily.AutoSize = true;

            btnSolutions.Text = "Count Solutions";
            btnSolutions.Left = 744;
            btnSolutions.Top = 142;
            btnSolutions.Width = 140;
            btnSolutions.AutoSize = true;

            btnCheck.Text = "Check";
            btnCheck.Left = 300;
            btnCheck.Top = 10;

            btnHint.Text = "Hint";
            btnHint.Left = 380;
            btnHint.Top = 10;

            btnSolve.Text = "Solve";
            btnSolve.Left = 460;
            btnSolve.Top = 10;

            btnSave.Text = "Save";
            btnSave.Left = 540;
            btnSave.Top = 10;

            btnLoad.Text = "Load";
            btnLoad.Left = 620;
            btnLoad.Top = 10;

            btnNotes.Text = "Notes Mode: OFF";
            btnNotes.Left = 744;
            btnNotes.Top = 54;
            btnNotes.Width = 140;
            btnNotes.Click += ToggleNotesMode;

            btnCreatePuzzle.Text = "Create Puzzle";
            btnCreatePuzzle.Left = 744;
            btnCreatePuzzle.Top = 186;
            btnCreatePuzzle.Width = 140;

            btnSaveCustom.Text = "Save Custom";
            btnSaveCustom.Left = 744;
            btnSaveCustom.Top = 230;
            btnSaveCustom.Width = 140;

            btnAnalyzer.Text = "Puzzle Analyzer";
            btnAnalyzer.Left = 599;
            btnAnalyzer.Top = 54;
            btnAnalyzer.Width = 140;

            btnMistakeLocator.Text = "Mistake Locator";
            btnMistakeLocator.Left = 599;
            btnMistakeLocator.Top = 98;
            btnMistakeLocator.Width = 140;
            Controls.Add(btnMistakeLocator);
            btnMistakeLocator.Click += LocateMistakes;

            Controls.Add(btnAnalyzer);
            btnAnalyzer.Click += AnalyzePuzzle;

            btnHeatMap.Text = "Heat Map";
            btnHeatMap.Left = 599;
            btnHeatMap.Top = 142;
            btnHeatMap.Width = 140;
            Controls.Add(btnHeatMap);
            btnHeatMap.Click += ShowHeatMap;

            lblStatus.Left = 20;
            lblStatus.Top = 390;
            lblStatus.Width = 330;

            lblTimer.Left = 20;
            lblTimer.Top = 410;
            lblTimer.Width = 330;

            lblScore.Left = 20;
            lblScore.Top = 430;
            lblScore.Width = 330;
            lblScore.Text = "Score: 0";

            lblHintCounter.Left = 20;
            lblHintCounter.Top = 450;
            lblHintCounter.Width = 330;
            lblHintCounter.Text = "Hints Used: 0";

            lblProgress.Left = 20;
            lblProgress.Top = 470;
            lblProgress.Width = 330;
            lblProgress.Text = "Progress: 0%";

            lblStats.Left = 365;
            lblStats.Top = 390;
            lblStats.Width = 250;
            lblStats.Height = 230;
            lblStats.BackColor = Color.White;
            lblStats.Padding = new Padding(10);
            lblStats.Text = "Puzzle Generator Statistics";

            btnProfile.Text = "Player Profile";
            btnProfile.Left = 744;
            btnProfile.Top = 274;
            btnProfile.Width = 140;

            btnLeaderboard.Text = "Leaderboard";
            btnLeaderboard.Left = 744;
            btnLeaderboard.Top = 318;
            btnLeaderboard.Width = 140;
            Controls.Add(btnLeaderboard);
            btnLeaderboard.Click += ShowLeaderboard;

            lblProbability.Left = 20;
            lblProbability.Top = 490;
            lblProbability.Width = 330;
            lblProbability.Text = "Solve Chance: 0%";
            Controls.Add(lblProbability);

            lblPuzzleRating.Left = 20;
            lblPuzzleRating.Top = 510;
            lblPuzzleRating.Width = 330;
            lblPuzzleRating.Text = "Puzzle Rating: ★☆☆☆☆";
            Controls.Add(lblPuzzleRating);


            lblPlayerProfile.Left = 632;
            lblPlayerProfile.Top = 390;
            lblPlayerProfile.Width = 250;
            lblPlayerProfile.Height = 230;
            lblPlayerProfile.BackColor = Color.White;
            lblPlayerProfile.Padding = new Padding(10);

            Controls.Add(btnProfile);
            Controls.Add(lblPlayerProfile);
            btnProfile.Click += ShowPlayerProfile;

            pnl.Left = 10;
            pnl.Top = 60;
            pnl.Width = 575;
            pnl.Height = 600;
            pnl.AutoScroll = true;


            PuzzleTimer.Interval = 1000;
            PuzzleTimer.Tick += UpdateTimer;

            FadeTimer.Interval = 10;
            FadeTimer.Tick += FadePuzzleTick;

            // These later assignments override the Left values given above and move the main
            // action buttons to the right of the combo boxes.
            btnNew.Left = 410;
            btnCheck.Left = 490;
            btnHint.Left = 570;
            btnSolve.Left = 650;
            btnSave.Left = 730;
            btnLoad.Left = 810;

            // Only controls in the form's Controls collection are shown and visited by the styling
            // loops in ApplyTheme and ApplyModernUI, so every control has to be added here or in
            // one of the separate Add calls.
            Controls.AddRange(new Control[]
            {
            cboSize,
            cboDifficulty,
            btnNew,
            btnCheck,
            btnHint,
            btnSolve,
            btnSave,
            btnLoad,
            btnDaily,
            btnSolutions,
            btnLeaderboard,
            btnAnalyzer,
            lblStatus,
            lblTimer,
            lblScore,
            lblHintCounter,
            lblProgress,
            pnl
            });

            Controls.Add(cboTarget);

            // InitializeThemes has to fill cboTheme before LoadSelectedTheme can match the saved
            // name; both run before ThemeChanged is attached below, so restoring the theme doesn't
            // write it back to disk.
            InitializeThemes();
            LoadSelectedTheme();

            Controls.Add(btnNotes);
            Controls.Add(lblStats);

            Controls.Add(btnCreatePuzzle);
            Controls.Add(btnSaveCustom);

            btnNew.Click += NewPuzzle;
            btnCheck.Click += CheckPuzzle;
            btnHint.Click += HintPuzzle;
            btnSolve.Click += SolvePuzzle;
            btnSave.Click += SavePuzzle;
            btnLoad.Click += LoadPuzzle;
            btnDaily.Click += DailyChallenge;
            btnSolutions.Click += GetSolutions;
            btnCreatePuzzle.Click += TogglePuzzleCreator;
            btnSaveCustom.Click += SaveCustomPuzzle;
            cboTheme.SelectedIndexChanged += ThemeChanged;

            // RoundControl uses each control's current size, so it runs after both statistics
            // panels have their Width and Height.
            RoundControl(lblStats, 12);
            RoundControl(lblPlayerProfile, 12);

            // Replaces the form and label fonts set earlier and attaches the button hover
            // handlers; it runs once here, since each further call would attach another pair of
            // handlers.
            ApplyModernUI();

            // Needs cboTarget, cboDifficulty and cboTheme already filled, because GeneratePuzzle
            // reads the first two and ApplyTheme reads the third.
            GeneratePuzzle(3);

            // Loading the profile after generation means UpdatePlayerProfile shows the saved
            // totals next to the new puzzle's zeroed hint and mistake counts.
            LoadProfile();
            LoadLeaderboard();
            // Lifts the statistics panel above the grid panel, whose 600-pixel height reaches down
            // over the panel's position.
            lblStats.BringToFront();
        }

        /// <summary>
        /// Discards the panel's old controls and allocates new Grid, FixedCells and total-label
        /// arrays for the given size, so nothing stored in the previous cells survives; callers
        /// fill in text, Tags and clue flags afterwards.
        /// </summary>
        private void BuildGrid(int size)
        {
            pnl.Controls.Clear();
            Grid = new TextBox[size, size];
            FixedCells = new bool[size, size];
            RowTotalLabels = new Label[size];
            ColumnTotalLabels = new Label[size];

            for (var r = 0; r < size; r++)
            {
                for (var c = 0; c < size; c++)
                {
                    var txt = new TextBox
                    {
                        Width = CellSize,
                        Height = CellSize,
                        TextAlign = HorizontalAlignment.Center,
                        Font = new Font("Segoe UI Semibold", 12),

                        BorderStyle = BorderStyle.FixedSingle,
                        BackColor = Color.WhiteSmoke
                    };

                    // The pitch is CellSize + CellSpacing = 49, so for example column 2 starts at
                    // x = 98 and row 2 at y = 98.
                    txt.Left = c * (txt.Width + CellSpacing);
                    txt.Top = r * (txt.Height + CellSpacing);
                    // All six handlers are attached to each new box; because BuildGrid always
                    // creates new boxes, the handlers never pile up on a reused cell.
                    txt.KeyPress += GridCell_KeyPress;
                    txt.Validating += GridCell_Validating;
                    txt.TextChanged += GridCell_TextChanged;
                    txt.KeyDown += GridCell_KeyDown;
                    txt.Enter += GridCell_Enter;
                    txt.Leave += GridCell_Leave;

                    // Rounds the corners using the box's 50×50 size assigned above.
                    RoundControl(txt, 8);

                    pnl.Controls.Add(txt);
                    Grid[r, c] = txt;
                }
            }

            for (var r = 0; r < size; r++)
            {
                // Row totals sit just right of the grid: for size 3 the cells end near 3 × 49 =
                // 147, and the labels start at 167. The text embeds TargetSum, so callers set
                // TargetSum before building.
                var lblRowTotal = new Label
                {
                    Width = 100,
                    Height = 25,
                    Left = size * 49 + 20,
                    Top = r * 28 + 6,

                    Text = $"0 / {TargetSum}",
                    Font = new Font("Segoe UI", 9, FontStyle.Bold)
                };

                pnl.Controls.Add(lblRowTotal);
                RowTotalLabels[r] = lblRowTotal;
            }

            for (var c = 0; c < size; c++)
            {
                // Column total c is placed at c × 49 so that it lines up under its column of
                // cells.
                var lblColTotal = new Label
                {
                    Width = CellSize,
                    Height = 40,
                    Left = c * 49,
                    Top = size * 28,
                    Text = "0",
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = new Font("Segoe UI", 9, FontStyle.Bold)
                };

                pnl.Controls.Add(lblColTotal);
                ColumnTotalLabels[c] = lblColTotal;
            }
        }

        /// <summary>
        /// Resets the per-puzzle counters and the timer, rebuilds the grid, creates a solution, and
        /// makes each cell a clue with a probability set by the difficulty. It then refreshes every
        /// display, records generator statistics, applies the theme and starts the fade-in.
        /// </summary>
        private void GeneratePuzzle(int size)
        {
            var sw = new Stopwatch();
            sw.Start();
            var revealed = 0;
            var hidden = 0;
            lblHintCounter.Text = "Hints Used: 0";
            HintPenalty = 0;
            SmartHintLevel = 0;
            // TargetSum must be set before BuildGrid, which writes it into the row labels, and
            // before GenerateSolutionWithRandom, which divides it among the cells.
            TargetSum = Convert.ToInt32(cboTarget.Text);
            HintsUsed = 0;
            MistakesMade = 0;
            lblScore.Text = "Score: 0";
            ElapsedSeconds = 0;
            lblTimer.Text = "Time: 00:00";
            // Stopping and then starting the timer restarts the one-second interval from the
            // moment the new puzzle begins.
            PuzzleTimer.Stop();
            PuzzleTimer.Start();
            BoardSize = size;
            BuildGrid(size);
            var solution = GenerateSolutionWithRandom(size, rnd);
            Solution = solution;
            for (var r = 0; r < size; r++)
            {
                for (var c = 0; c < size; c++)
                {
                    double revealChance;

                    // Each cell is drawn independently, so on a 10×10 Expert board about 15 of the
                    // 100 cells are revealed on average, though any count from 0 to 100 can occur.
                    // Unknown difficulty text falls back to the Medium rate.
                    switch (cboDifficulty.Text)
                    {
                        case "Easy":
                            revealChance = 0.65;
                            break;

                        case "Medium":
                            revealChance = 0.45;
                            break;

                        case "Hard":
                            revealChance = 0.30;
                            break;

                        case "Expert":
                            revealChance = 0.15;
                            break;

                        default:
                            revealChance = 0.45;
                            break;
                    }

                    // Setting Text here raises GridCell_TextChanged before ReadOnly and Tag are
                    // set; that handler reads a null Tag, which Convert.ToInt32 turns into 0, and
                    // the coloring it applies is overwritten on the next lines.
                    if (rnd.NextDouble() < revealChance)
                    {
                        revealed++;
                        Grid[r, c].Text = solution[r, c].ToString();
                        Grid[r, c].ReadOnly = true;
                        Grid[r, c].BackColor = CurrentTheme.FixedCell;

                        FixedCells[r, c] = true;
                    }
                    else
                    {
                        hidden++;
                        // Hidden cells get their answer before their text is cleared, so the
                        // TextChanged handler that clearing may trigger already sees the real
                        // answer.
                        Grid[r, c].Tag = solution[r, c];
                        Grid[r, c].Text = "";
                        Grid[r, c].ReadOnly = false;
                        Grid[r, c].BackColor = CurrentTheme.EditableCell;
                    }
                }
            }

            // The first loop gives Tags only to hidden cells, so this pass stores the answer in
            // every cell; Check, hints, Solve, saving and the analyzers all read answers from Tag.
            for (var r = 0; r < size; r++)
                for (var c = 0; c < size; c++)
                    Grid[r, c].Tag = solution[r, c];

            lblStatus.Text = $"Puzzle Generated ({cboDifficulty.Text})";

            // Progress, totals, solve chance and rating all depend on the clue flags and Tags set
            // above, so they refresh only after the fill loops.
            UpdateProgress();
            UpdateLiveTotals();
            UpdateSolveProbability();
            UpdatePuzzleRating();
            // The measured time covers grid building, solution generation and the label refreshes
            // above, but not the statistics call itself.
            sw.Stop();
            UpdateGeneratorStatistics(
                revealed,
                hidden,
                sw.Elapsed.TotalMilliseconds);
            // Repaints every cell from FixedCells with the current theme, replacing colors that
            // were assigned while CurrentTheme may still have been empty.
            ApplyTheme();
            StartPuzzleFadeIn();

        }

        /// <summary>
        /// cboSize is a drop-down list of integer strings, so the conversion always gets one of 3
        /// to 10.
        /// </summary>
        private void NewPuzzle(object sender, EventArgs e)
        {
            GeneratePuzzle(Convert.ToInt32(cboSize.Text));
        }

        /// <summary>
        /// Validates every row first, stopping at the first unparsable cell, out-of-range value or
        /// wrong row sum, and then every column; only a fully correct board reaches scoring.
        /// Invalid cells are reported without counting a mistake, while each wrong row or column
        /// sum adds one to MistakesMade.
        /// </summary>
        private void CheckPuzzle(object sender, EventArgs e)
        {
            for (var row = 0; row < BoardSize; row++)
            {
                var rowSum = 0;

                for (var col = 0; col < BoardSize; col++)
                {
                    // TryParse fails on empty text, so a blank cell also ends the check with the
                    // invalid-number message.
                    if (!int.TryParse(Grid[row, col].Text,
                    out int value))
                    {
                        MessageBox.Show("Invalid number detected.");
                        return;
                    }

                    if (value < 0 || value > TargetSum)
                    {
                        MessageBox.Show(
                        $"Cell ({row + 1},{col + 1}) must contain a value between 0 and " +
                        $"{TargetSum}."
                        );

                        return;
                    }

                    rowSum += value;
                }

                if (rowSum != TargetSum)
                {
                    MistakesMade++;
                    MessageBox.Show(
                    $"Row {row + 1} <> {TargetSum}"
                    );

                    return;
                }
            }

            for (var col = 0; col < BoardSize; col++)
            {
                var colSum = 0;

                // int.Parse can't fail here, because the row pass has already parsed every cell
                // and would have returned on any failure.
                for (var row = 0; row < BoardSize; row++)
                    colSum += int.Parse(Grid[row, col].Text);

                if (colSum != TargetSum)
                {
                    MistakesMade++;
                    MessageBox.Show(
                    $"Column {col + 1} <> {TargetSum}"
                    );

                    return;
                }
            }

            // The timer is stopped after a win or after Solve, so a repeated Check then only
            // confirms the board, without counting the game again or recording another score.
            if (!PuzzleTimer.Enabled)
            {
                MessageBox.Show("Correct!");
                return;
            }

            PuzzleTimer.Stop();
            // The score is taken while ElapsedSeconds, HintPenalty and MistakesMade still describe
            // this puzzle, before any lifetime totals change.
            var finalScore = CalculateScore();

            GamesPlayed++;
            GamesWon++;
            TotalScore += finalScore;
            TotalTimePlayed += ElapsedSeconds;

            // Runs after GamesWon is incremented, so the first win is seen as GamesWon == 1.
            CheckAchievements(finalScore);

            if (finalScore > BestScore)
                BestScore = finalScore;
            AddLeaderboardScore(
            PlayerName,
            finalScore,
            ElapsedSeconds
            );

            UpdatePlayerProfile();

            lblScore.Text =
            $"Score: {finalScore}  " +
            $"(Hints: {HintsUsed}, Mistakes: {MistakesMade})";

            var ts = TimeSpan.FromSeconds(ElapsedSeconds);

            MessageBox.Show(
            "Correct!" + Environment.NewLine +
            "Time: " + ts.ToString(@"mm\:ss") + Environment.NewLine +
            "Score: " + finalScore + Environment.NewLine +
            "Hints Used: " + HintsUsed + Environment.NewLine +
            "Mistakes: " + MistakesMade
            );

            // Set directly, because a correct board may still contain editable cells whose entries
            // differ from their Tags, which UpdateProgress would count as unfinished.
            lblProgress.Text = "Progress: 100%";
            UpdateSolveProbability();
        }

        /// <summary>
        /// Escalating hints: each press raises SmartHintLevel by one and runs the next tier, from
        /// naming a row up to revealing cells, each with a larger HintPenalty. HintsUsed and its
        /// label rise even when the tier finds nothing to show.
        /// </summary>
        private void HintPuzzle(object sender, EventArgs e)
        {
            // Expert returns before any counter changes, so refused hints cost nothing.
            if (cboDifficulty.Text == "Expert")
            {
                MessageBox.Show("Hints disabled in Expert mode.");
                return;
            }
            SmartHintLevel++;
            HintsUsed++;
            lblHintCounter.Text = $"Hints Used: {HintsUsed}";

            switch (SmartHintLevel)
            {
                case 1:
                    {
                        // Names the row whose parsed sum is furthest from the target, counting
                        // blank or unparsable cells as 0; with rows at 60 and 100 against a target
                        // of 100, the first row (difference 40) is named, and ties keep the lower
                        // row.
                        var worstRow = -1;
                        var worstDifference = -1;

                        for (int r = 0; r < BoardSize; r++)
                        {
                            int sum = 0;

                            for (int c = 0; c < BoardSize; c++)
                                if (int.TryParse(Grid[r, c].Text, out var x))
                                    sum += x;

                            var difference = Math.Abs(TargetSum - sum);

                            if (difference > worstDifference)
                            {
                                worstDifference = difference;
                                worstRow = r;
                            }
                        }

                        HintPenalty += 25;

                        MessageBox.Show(
                            "Level 1 Hint:" + Environment.NewLine +
                            $"Focus on Row {worstRow + 1}.");

                        break;
                    }

                case 2:
                    {
                        // Marks the first editable cell whose number differs from its Tag in gold;
                        // blank cells are skipped. The early return also skips the refresh calls
                        // at the end of the method.
                        for (int r = 0; r < BoardSize; r++)
                        {
                            for (int c = 0; c < BoardSize; c++)
                            {
                                if (FixedCells[r, c])
                                    continue;

                                if (int.TryParse(
                                    Grid[r, c].Text,
                                    out var value))
                                {
                                    if (value != Convert.ToInt32(Grid[r, c].Tag))
                                    {
                                        Grid[r, c].BackColor = Color.Gold;

                                        HintPenalty += 50;
                                        MessageBox.Show(
                                            "Level 2 Hint:" + Environment.NewLine +
                                            $"Cell ({r + 1},{c + 1}) may be incorrect.");

                                        return;
                                    }
                                }
                            }
                        }

                        // No penalty is charged when nothing wrong is found.
                        MessageBox.Show("No incorrect cells found.");
                        break;
                    }
                case 3:
                    {
                        // Gives a window around the answer of the first empty editable cell; an
                        // answer of 3 gives 0 to 8, because only the lower end is clamped at 0. If
                        // there is no empty cell, the tier ends with no message and no penalty.
                        for (int r = 0; r < BoardSize; r++)
                        {
                            for (int c = 0; c < BoardSize; c++)
                            {
                                if (FixedCells[r, c])
                                    continue;

                                if (string.IsNullOrWhiteSpace(
                                    Grid[r, c].Text))
                                {
                                    var actual =
                                        Convert.ToInt32(
                                            Grid[r, c].Tag);

                                    var min =
                                        Math.Max(0,
                                            actual - 5);

                                    var max =
                                        actual + 5;

                                    HintPenalty += 75;

                                    MessageBox.Show(
                                        "Level 3 Hint:" + Environment.NewLine +
                                        $"Cell ({r + 1},{c + 1}) " +
                                        $"is between {min} and {max}.");

                                    return;
                                }
                            }
                        }
                        break;
                    }

                // Names the first row whose parsed sum misses the target, along with TargetSum -
                // sum, which is negative when the row is over; a row at 120 against 100 reads
                // "needs -20 more".
                case 4:
                    {
                        for (int r = 0; r < BoardSize; r++)
                        {
                            int sum = 0;

                            for (int c = 0; c < BoardSize; c++)
                                if (int.TryParse(Grid[r, c].Text, out int value))
                                    sum += value;

                            if (sum != TargetSum)
                            {
                                HintPenalty += 100;

                                MessageBox.Show(
                                    "Level 4 Hint:" + Environment.NewLine +
                                    $"Row {r + 1} needs {TargetSum - sum} more.");

                                return;
                            }
                        }

                        break;
                    }

                // Fills the first empty editable cell with its answer; setting Text raises
                // TextChanged, which updates the totals before the green color is applied.
                case 5:
                    {
                        for (int r = 0; r < BoardSize; r++)
                        {
                            for (int c = 0; c < BoardSize; c++)
                            {
                                if (!FixedCells[r, c])
                                {
                                    if (string.IsNullOrWhiteSpace(Grid[r, c].Text))
                                    {
                                        Grid[r, c].Text = Grid[r, c].Tag.ToString();
                                        Grid[r, c].BackColor = Color.LightGreen;

                                        HintPenalty += 150;

                                        MessageBox.Show(
                                            "Level 5 Hint:" + Environment.NewLine +
                                            $"Revealed Cell ({r + 1},{c + 1})");

                                        return;
                                    }
                                }
                            }
                        }

                        break;
                    }

                // Tiers six and up keep revealing: each press corrects the first editable cell
                // whose text differs from its answer, blank cells included, at 200 points each,
                // until no such cell remains.
                default:
                    {
                        for (int r = 0; r < BoardSize; r++)
                        {
                            for (int c = 0; c < BoardSize; c++)
                            {
                                if (!FixedCells[r, c])
                                {
                                    if (Grid[r, c].Text != Grid[r, c].Tag.ToString())
                                    {
                                        Grid[r, c].Text = Grid[r, c].Tag.ToString();
                                        Grid[r, c].BackColor = Color.LightGreen;

                                        HintPenalty += 200;

                                        MessageBox.Show(
                                            "Advanced Hint:" + Environment.NewLine +
                                            $"Revealed Cell ({r + 1},{c + 1})");

                                        return;
                                    }
                                }
                            }
                        }

                        MessageBox.Show("No further hints available.");
                        break;
                    }
            }

            // Reached only by tiers that ended without an early return, so the displays are
            // refreshed after a fruitless search as well.
            UpdateProgress();
            UpdateLiveTotals();
            UpdateSolveProbability();
        }
        /// <summary>
        /// Counts the game as played but not won if it was still running, stops the clock, and
        /// writes every answer from Tag into the grid; each write raises TextChanged, which
        /// recolors cells and refreshes the totals.
        /// </summary>
        private void SolvePuzzle(object sender, EventArgs e)
        {
            if (PuzzleTimer.Enabled)
                GamesPlayed++;
            PuzzleTimer.Stop();

            for (var r = 0; r < BoardSize; r++)
            {
                for (var c = 0; c < BoardSize; c++)
                {
                    Grid[r, c].Text = Grid[r, c].Tag.ToString();
                }
            }

            // Set directly, with no score, leaderboard entry or win recorded.
            lblProgress.Text = "Progress: 100%";
        }

        /// <summary>
        /// Writes a plain-text .sav file: ten header lines (size, target, hint and mistake
        /// counters, penalty, hint tier, elapsed seconds, difficulty, theme, notes flag), then one
        /// line per cell in row-major order, then one line per solution value. LoadPuzzle reads the
        /// same sequence back, so the two methods must change together.
        /// </summary>
        private void SavePuzzle(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "Complete Save|*.sav"
            };

            if (sfd.ShowDialog() != DialogResult.OK)
                return;

            try
            {
                using (var sw = new StreamWriter(sfd.FileName))
                {
                    sw.WriteLine(BoardSize);
                    sw.WriteLine(TargetSum);
                    sw.WriteLine(HintsUsed);
                    sw.WriteLine(MistakesMade);
                    sw.WriteLine(HintPenalty);
                    sw.WriteLine(SmartHintLevel);
                    sw.WriteLine(ElapsedSeconds);

                    sw.WriteLine(cboDifficulty.Text);
                    sw.WriteLine(cboTheme.Text);
                    sw.WriteLine(NotesMode);

                    for (var r = 0; r < BoardSize; r++)
                    {
                        for (var c = 0; c < BoardSize; c++)
                        {
                            // Cell text, which in notes mode may contain commas, is stored with
                            // each comma replaced by <COMMA>, and LoadPuzzle reverses the
                            // replacement.
                            string text = Grid[r, c].Text.Replace(",", "<COMMA>");

                            // Each cell line is text|clue|answer|readonly; the booleans are
                            // written as True or False, which bool.Parse accepts on load.
                            sw.WriteLine(
                                string.Join("|",
                                    text,
                                    FixedCells[r, c],
                                    Convert.ToInt32(Grid[r, c].Tag),
                                    Grid[r, c].ReadOnly));
                        }
                    }

                    // The solution block follows all the cell lines, in the same row-major order.
                    for (int r = 0; r < BoardSize; r++)
                        for (int c = 0; c < BoardSize; c++)
                            sw.WriteLine(Solution[r, c]);
                }

                lblStatus.Text = "Complete Game State Saved";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reads a .sav file in exactly SavePuzzle's order, rebuilds the grid at the saved size,
        /// restores every cell and the solution, then refreshes the labels and restarts the clock
        /// from the saved elapsed time. Any exception shows a single message, and values assigned
        /// before the failing line keep their new contents.
        /// </summary>
        private void LoadPuzzle(object sender, EventArgs e)
        {
            OpenFileDialog ofd =
            new OpenFileDialog
            {
                Filter = "Complete Save|*.sav"
            };

            if (ofd.ShowDialog() != DialogResult.OK)
                return;

            try
            {
                var lines = File.ReadAllLines(ofd.FileName);

                var line = 0;

                BoardSize = int.Parse(lines[line]);
                line++;

                TargetSum = int.Parse(lines[line]);
                line++;

                HintsUsed = int.Parse(lines[line]);
                line++;

                MistakesMade = int.Parse(lines[line]);
                line++;

                HintPenalty = int.Parse(lines[line]);
                line++;

                SmartHintLevel = int.Parse(lines[line]);
                line++;

                ElapsedSeconds = int.Parse(lines[line]);
                line++;

                // Assigning the combo texts selects the matching items, so later reads of
                // cboDifficulty, cboSize and cboTarget see the loaded values.
                cboDifficulty.Text = lines[line];
                line++;

                var theme = lines[line];
                line++;

                NotesMode = bool.Parse(lines[line]);
                line++;

                cboSize.Text = BoardSize.ToString();
                cboTarget.Text = TargetSum.ToString();

                // Needs BoardSize and TargetSum already loaded, since it sizes the arrays and
                // writes TargetSum into the row labels.
                BuildGrid(BoardSize);
                // Changing cboTheme's selection here raises ThemeChanged, which applies the theme
                // and writes it to the settings file; the cells are colored again in the loop
                // below and by ApplyTheme.
                cboTheme.Text = theme;
                Solution = new int[BoardSize, BoardSize];

                for (var r = 0; r < BoardSize; r++)
                {
                    for (var c = 0; c < BoardSize; c++)
                    {
                        var parts = lines[line].Split('|');
                        line++;

                        // Text is set before the cell's Tag and clue flag, so the TextChanged
                        // handler it triggers sees a null Tag read as 0; the coloring below and
                        // ApplyTheme repaint the cell afterwards.
                        Grid[r, c].Text = parts[0].Replace("<COMMA>", ",");
                        FixedCells[r, c] = bool.Parse(parts[1]);
                        Grid[r, c].Tag = int.Parse(parts[2]);
                        Grid[r, c].ReadOnly = bool.Parse(parts[3]);

                        if (FixedCells[r, c])
                            Grid[r, c].BackColor = CurrentTheme.FixedCell;
                        else
                            Grid[r, c].BackColor = CurrentTheme.EditableCell;
                    }
                }

                for (var r = 0; r < BoardSize; r++)
                {
                    for (var c = 0; c < BoardSize; c++)
                    {
                        Solution[r, c] = int.Parse(lines[line]);
                        line++;
                    }
                }

                lblHintCounter.Text = $"Hints Used: {HintsUsed}";

                var ts = TimeSpan.FromSeconds(ElapsedSeconds);
                lblTimer.Text = "Time: " + ts.ToString(@"mm\:ss");

                btnNotes.Text = NotesMode
                    ? "Notes Mode: ON"
                    : "Notes Mode: OFF";

                UpdateProgress();
                UpdateLiveTotals();
                UpdatePuzzleRating();

                ApplyTheme();

                // The timer resumes counting from the loaded ElapsedSeconds, so a restored game
                // keeps its time so far.
                PuzzleTimer.Stop();
                PuzzleTimer.Start();

                lblStatus.Text = "Complete Game State Loaded";
                UpdateSolveProbability();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to load save." + Environment.NewLine +
                    ex.Message);
            }
        }

        /// <summary>
        /// Draws random weights from 1 to TargetSum - 1, scales each row so its rounded shares add
        /// up to TargetSum, and folds the rounding drift into column 0; it then adds each column's
        /// shortfall to row 0. With a target of 100 and weights 1, 1, 1, each share rounds 33.33
        /// down to 33, the row totals 99, and column 0 receives +1.
        /// </summary>
        private int[,] GenerateSolution(int size)
        {
            int[,] solution = new int[size, size];

            //create random starting values
            int[,] raw = new int[size, size];

            for (var r = 0; r < size; r++)
            {
                for (var c = 0; c < size; c++)
                {
                    // Next's upper bound is exclusive, so the weights run from 1 to TargetSum - 1
                    // and every row sum is positive.
                    raw[r, c] = rnd.Next(1, TargetSum);
                }
            }

            for (var r = 0; r < size; r++)
            {
                var rowSum = 0;

                for (var c = 0; c < size; c++)
                    rowSum += raw[r, c];

                var accumulated = 0;

                for (var c = 0; c < size; c++)
                {
                    // The cell's share is its weight divided by the row's weight total, scaled to
                    // TargetSum; weights 20, 30, 50 with a target of 100 give exactly 20, 30, 50.
                    solution[r, c] =
                        (int)Math.Round(
                            (double)raw[r, c] / rowSum * TargetSum);

                    accumulated += solution[r, c];
                }
                var adjustment = TargetSum - accumulated;
                solution[r, 0] += adjustment;
            }
            for (int c = 0; c < size; c++)
            {
                int colSum = 0;

                for (int r = 0; r < size; r++)
                    colSum += solution[r, c];

                int adjustment = TargetSum - colSum;

                solution[0, c] += adjustment;
            }

            return solution;
        }

        /// <summary>
        /// Advances the clock by one second on each tick. The mm format shows only the minutes
        /// component, so at 3725 seconds the label reads 02:05.
        /// </summary>
        private void UpdateTimer(object sender, EventArgs e)
        {
            ElapsedSeconds++;

            TimeSpan ts = TimeSpan.FromSeconds(ElapsedSeconds);

            lblTimer.Text = "Time: " + ts.ToString(@"mm\:ss");
        }

        /// <summary>
        /// Starts at 1000 and subtracts seconds, hint penalties and 25 per mistake, clamped at 0;
        /// after 120 seconds, hints costing 25 + 50, and 2 mistakes, 1000 - 120 - 75 - 50 = 755.
        /// </summary>
        private int CalculateScore()
        {
            var score = 1000;

            //faster completion increases score
            score -= ElapsedSeconds;

            //each hint costs points
            score -= HintPenalty;

            //incorrect validations reduce score
            score -= (MistakesMade * 25);

            if (score < 0)
                score = 0;

            return score;
        }

        /// <summary>
        /// Turns today's date into an eight-digit year-month-day number, so every run on the same
        /// calendar day gets the same seed.
        /// </summary>
        private void DailyChallenge(object sender, EventArgs e)
        {
            int seed = Convert.ToInt32(DateTime.Today.ToString("yyyyMMdd"));
            GenerateDailyPuzzle(Convert.ToInt32(cboSize.Text),
                seed);
        }

        /// <summary>
        /// Passes the full Solution grid, which contains no -1 entries, so CountSolutions reports 1
        /// when that grid satisfies every row and column and 0 otherwise.
        /// </summary>
        private void GetSolutions(object sender, EventArgs e)
        {
            int count = CountSolutions(Solution, FixedCells, 2);
            Microsoft.VisualBasic.Interaction.MsgBox("Number of Solutions: " + count.ToString());
        }

        /// <summary>
        /// Mirrors GeneratePuzzle but draws from a Random seeded by the date, so the same day,
        /// size, target and difficulty always produce the same solution and clue layout. Clue flags
        /// are set explicitly in both branches, and no fade-in is started.
        /// </summary>
        private void GenerateDailyPuzzle(int size, int seed)
        {
            var sw = new Stopwatch();
            sw.Start();
            var revealed = 0;
            var hidden = 0;
            lblHintCounter.Text = "Hints Used: 0";
            HintPenalty = 0;
            SmartHintLevel = 0;
            TargetSum = Convert.ToInt32(cboTarget.Text);
            HintsUsed = 0;
            MistakesMade = 0;
            lblScore.Text = "Score: 0";
            ElapsedSeconds = 0;
            lblTimer.Text = "Time: 00:00";
            PuzzleTimer.Stop();
            PuzzleTimer.Start();
            BoardSize = size;

            BuildGrid(size);

            // One seeded generator feeds the solution shuffle and then the clue draws in a fixed
            // order, so changing how many numbers either part draws changes the whole daily
            // layout.
            Random dailyRng =
            new Random(seed);
            var solution =
            GenerateSolutionWithRandom(
                size,
                dailyRng);
            Solution = solution;

            for (var r = 0; r < size; r++)
            {
                for (var c = 0; c < size; c++)
                {
                    double revealChance;

                    switch (cboDifficulty.Text)
                    {
                        case "Easy":
                            revealChance = 0.65;
                            break;

                        case "Medium":
                            revealChance = 0.45;
                            break;

                        case "Hard":
                            revealChance = 0.30;
                            break;

                        case "Expert":
                            revealChance = 0.15;
                            break;

                        default:
                            revealChance = 0.45;
                            break;
                    }

                    if (dailyRng.NextDouble() < revealChance)
                    {
                        Grid[r, c].Text =
                        solution[r, c].ToString();

                        Grid[r, c].ReadOnly = true;
                        Grid[r, c].BackColor =
                            CurrentTheme.FixedCell;

                        FixedCells[r, c] = true;
                        revealed++;
                    }
                    else
                    {
                        Grid[r, c].Text = "";
                        Grid[r, c].ReadOnly = false;
                        Grid[r, c].BackColor =
                            CurrentTheme.EditableCell;

                        FixedCells[r, c] = false;
                        hidden++;
                    }

                    // Every cell gets its answer in the same pass, so no separate Tag pass is
                    // needed here.
                    Grid[r, c].Tag =
                        solution[r, c];
                }
            }

            // The long date form follows the current culture's settings.
            lblStatus.Text = $"Daily Challenge - {DateTime.Today.ToLongDateString()}";

            UpdateProgress();
            UpdateLiveTotals();
            UpdateSolveProbability();
            UpdatePuzzleRating();


            sw.Stop();
            UpdateGeneratorStatistics(
                revealed,
                hidden,
                sw.Elapsed.TotalMilliseconds);
            ApplyTheme();
        }



        /// <summary>
        /// Builds a valid answer grid by starting from an even split and then applying many random
        /// rectangle moves that keep every row and column sum equal to TargetSum. Every value stays
        /// between 0 and TargetSum, since none can go negative and each row sums to TargetSum.
        /// </summary>
        private int[,] GenerateSolutionWithRandom(
            int size,
            Random rng)
        {
            int[,] solution =
            new int[size, size];

            // With a target of 100 and size 3, the base is 33 and the remainder 1, so the diagonal
            // cells become 34; each row and column contains exactly one diagonal cell and sums to
            // 33 + 33 + 34 = 100.
            int baseValue = TargetSum / size;

            // Step 1:
            // Fill the entire grid with the base value.

            for (int r = 0; r < size; r++)
            {
                for (int c = 0; c < size; c++)
                    solution[r, c] = baseValue;
            }

            // Step 2:
            // Adjust diagonal to make sure
            // total equals TargetSum exactly.

            int remainder = TargetSum % size;

            for (int i = 0; i < size; i++)
                solution[i, i] += remainder;

            // Step 3:
            // Row-column preserving rectangle swaps

            int passes = size * size * 200;

            for (int pass = 0; pass < passes; pass++)
            {
                // The rows and the columns are each redrawn until they differ, which requires size
                // of at least 2; the size list starts at 3.
                int row1 = rng.Next(size);
                int row2 = rng.Next(size);

                while (row2 == row1)
                    row2 = rng.Next(size);

                int col1 = rng.Next(size);
                int col2 = rng.Next(size);

                while (col2 == col1)
                    col2 = rng.Next(size);

                // Adding delta at (row1,col1) and (row2,col2) and subtracting it at the other two
                // corners leaves every row and column sum unchanged. maxDelta is the most the two
                // decreased corners can lose without going negative, and minDelta is the most
                // negative delta the two increased corners can absorb. With corners 34, 33 / 33,
                // 33 this gives 33 and -33.
                int maxDelta =
                    Math.Min(
                        solution[row1, col2],
                        solution[row2, col1]);

                int minDelta =
                    -Math.Min(
                        solution[row1, col1],
                        solution[row2, col2]);

                // An empty range means all four corners would be pinned at their current values,
                // so the move is skipped.
                if (maxDelta - minDelta == 0)
                    continue;

                // The upper bound is exclusive, so the +1 lets delta reach maxDelta; a delta of 0
                // leaves the grid unchanged.
                int delta =
                    rng.Next(minDelta, maxDelta + 1);

                solution[row1, col1] += delta;
                solution[row1, col2] -= delta;
                solution[row2, col1] -= delta;
                solution[row2, col2] += delta;
            }

            return solution;
        }

        /// <summary>
        /// Filters typed characters: notes mode allows digits, commas and spaces, while normal mode
        /// allows digits and a minus sign. Control characters such as Backspace pass in both modes.
        /// </summary>
        private void GridCell_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (NotesMode)
            {
                if (!char.IsControl(e.KeyChar) &&
                    !char.IsDigit(e.KeyChar) &&
                    e.KeyChar != ',' &&
                    e.KeyChar != ' ')
                    e.Handled = true;
            }
            else
            {
                if (!char.IsControl(e.KeyChar) &&
                    !char.IsDigit(e.KeyChar) &&
                    e.KeyChar != '-')
                {
                    e.Handled = true;
                }
            }

        }

        /// <summary>
        /// Runs when focus is about to leave a cell; cancelling keeps the focus in the cell until
        /// its text is a whole number from 0 to TargetSum. Blank cells and notes mode are accepted
        /// as they are.
        /// </summary>
        private void GridCell_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TextBox txt = (TextBox)sender;

            if (NotesMode || string.IsNullOrWhiteSpace(txt.Text))
                return;

            if (!int.TryParse(txt.Text, out var value))
            {
                MessageBox.Show("Please enter a valid whole number.");
                txt.Focus();
                e.Cancel = true;
                return;
            }

            if (value < 0 || value > TargetSum)
            {
                MessageBox.Show("Values must be between 0 and " +
                                TargetSum + ".");
                txt.Focus();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Counts the editable cells whose parsed value equals their answer; 4 correct out of 6
        /// editable cells gives round(66.7) = 67%. A board with no editable cells stays at 0%.
        /// </summary>
        private void UpdateProgress()
        {
            int editableCells = 0;
            int filledCells = 0;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (FixedCells[r, c])
                        continue;

                    editableCells++;
                    if (int.TryParse(Grid[r, c].Text, out var value))
                    {
                        if (value == Convert.ToInt32(Grid[r, c].Tag))
                            filledCells++;
                    }
                }
            }

            var percentage = 0;

            if (editableCells > 0)
                percentage = (int)Math.Round(
                    (double)filledCells / editableCells * 100);

            lblProgress.Text = $"Progress: {percentage}%";
        }

        /// <summary>
        /// On every edit this first refreshes the totals and solve chance, then styles the cell for
        /// notes or for a number. For numbers it marks blank cells white, unparsable or too-large
        /// values coral, and otherwise compares the value with the answer in Tag before rechecking
        /// lines and progress.
        /// </summary>
        private void GridCell_TextChanged(object sender, EventArgs e)
        {
            TextBox txt = (TextBox)sender;
            UpdateLiveTotals();
            UpdateSolveProbability();
            if (NotesMode)
            {
                // Each edit assigns a newly created font, a smaller italic one in notes mode and a
                // bold one otherwise.
                txt.Font = new Font("Segoe UI", 7, FontStyle.Italic);
                txt.ForeColor = Color.DarkBlue;
                txt.BackColor = Color.White;
                return;
            }
            else
            {
                txt.Font = new Font("Segoe UI", 12, FontStyle.Bold);
                txt.ForeColor = Color.Black;
            }

            // Clue cells keep their theme color; only editable cells get feedback colors.
            if (txt.ReadOnly) return;

            if (string.IsNullOrWhiteSpace(txt.Text))
            {
                txt.BackColor = Color.White;
                UpdateProgress();
                return;
            }

            if (!int.TryParse(txt.Text, out int value))
            {
                txt.BackColor = Color.LightCoral;
                UpdateProgress();
                return;
            }

            // Only the upper bound is checked here; a negative value never matches a generated
            // answer, which is at least 0, so it ends up coral below.
            if (value > TargetSum)
            {
                txt.BackColor = Color.LightCoral;
                UpdateProgress();
                return;
            }

            int correct = Convert.ToInt32(txt.Tag);

            if (value == correct)
                txt.BackColor = Color.LightGreen;
            else
                txt.BackColor = Color.LightCoral;

            ValidateRowsAndColumns();
            UpdateProgress();
            // Cells changed by Solve or hints aren't focused, so the highlight is redrawn only for
            // the cell being typed in.
            if (txt.Focused)
                HighlightSelectedRowColumn();

        }

        /// <summary>
        /// Resets editable cells that are not marked LightCoral to the theme color, then tints the
        /// editable cells of every fully filled row or column whose sum misses the target.
        /// </summary>
        private void ValidateRowsAndColumns()
        {
            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (!FixedCells[r, c])
                    {
                        // Only LightCoral survives this reset, so a green mark on a correct entry
                        // goes back to the theme's editable color here.
                        if (Grid[r, c].BackColor != Color.LightCoral)
                            Grid[r, c].BackColor = CurrentTheme.EditableCell;
                    }
                }
            }

            for (int r = 0; r < BoardSize; r++)
            {
                int sum = 0;
                bool complete = true;

                for (int c = 0; c < BoardSize; c++)
                {
                    if (!int.TryParse(Grid[r, c].Text, out var value))
                    {
                        complete = false;
                        break;
                    }

                    sum += value;
                }

                // Only rows in which every cell parses are judged; a complete row with the wrong
                // sum turns its editable cells MistyRose, which also overrides their coral.
                if (complete && sum != TargetSum)
                {
                    for (int c = 0; c < BoardSize; c++)
                    {
                        if (!FixedCells[r, c])
                            Grid[r, c].BackColor = Color.MistyRose;
                    }
                }
            }

            for (int c = 0; c < BoardSize; c++)
            {
                int sum = 0;
                bool complete = true;

                for (int r = 0; r < BoardSize; r++)
                {
                    if (!int.TryParse(Grid[r, c].Text, out var value))
                    {
                        complete = false;
                        break;
                    }

                    sum += value;
                }

                if (complete && sum != TargetSum)
                {
                    for (int r = 0; r < BoardSize; r++)
                    {
                        if (!FixedCells[r, c])
                            Grid[r, c].BackColor = Color.MistyRose;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes every row and column sum from the parsed cells, treating blank cells as 0; a
        /// row holding 30, blank, 50 shows "80 / 100" in red. The guard returns before any grid has
        /// been built.
        /// </summary>
        private void UpdateLiveTotals()
        {
            if (Grid == null)
                return;
            for (int r = 0; r < BoardSize; r++)
            {
                var sum = 0;

                for (int c = 0; c < BoardSize; c++)
                {
                    if (int.TryParse(Grid[r, c].Text, out var value))
                        sum += value;
                }

                RowTotalLabels[r].Text = $"{sum} / {TargetSum}";

                if (sum == TargetSum)
                    RowTotalLabels[r].ForeColor = Color.Green;
                else
                    RowTotalLabels[r].ForeColor = Color.Red;
            }

            for (var c = 0; c < BoardSize; c++)
            {
                int sum = 0;

                for (var r = 0; r < BoardSize; r++)
                {
                    if (int.TryParse(Grid[r, c].Text, out var value))
                        sum += value;
                }

                ColumnTotalLabels[c].Text = sum.ToString();

                if (sum == TargetSum)
                    ColumnTotalLabels[c].ForeColor = Color.Green;
                else
                    ColumnTotalLabels[c].ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Moves focus between cells with the arrow keys, after finding the sender's position by a
        /// linear search of the grid; a box that isn't in the current grid is ignored.
        /// </summary>
        private void GridCell_KeyDown(
           object sender,
           KeyEventArgs e)
        {
            TextBox txt = (TextBox)sender;

            int row = -1;
            int col = -1;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (Grid[r, c] == txt)
                    {
                        row = r;
                        col = c;
                        break;
                    }
                }

                if (row != -1)
                    break;
            }

            if (row == -1)
                return;

            switch (e.KeyCode)
            {
                case Keys.Left:

                    if (col > 0)
                        Grid[row, col - 1].Focus();

                    // Suppressing the key stops it from also moving the caret inside the box; at
                    // the grid's edge the key is swallowed and focus stays where it is.
                    e.SuppressKeyPress = true;
                    break;

                case Keys.Right:

                    if (col < BoardSize - 1)
                        Grid[row, col + 1].Focus();

                    e.SuppressKeyPress = true;
                    break;

                case Keys.Up:

                    if (row > 0)
                        Grid[row - 1, col].Focus();

                    e.SuppressKeyPress = true;
                    break;

                case Keys.Down:

                    if (row < BoardSize - 1)
                        Grid[row + 1, col].Focus();

                    e.SuppressKeyPress = true;
                    break;

                // In notes mode Delete clears the whole note at once; otherwise the key is left to
                // the text box.
                case Keys.Delete:
                    if (NotesMode)
                    {
                        txt.Clear();

                        e.SuppressKeyPress = true;
                    }
                    break;


            }
        }

        /// <summary>
        /// Only typing and styling from now on are affected; cells already styled keep their fonts
        /// until their next edit.
        /// </summary>
        private void ToggleNotesMode(object sender, EventArgs e)
        {
            NotesMode = !NotesMode;

            if (NotesMode)
            {
                btnNotes.Text = "Notes Mode: ON";
                btnNotes.BackColor = Color.LightBlue;
            }
            else
            {
                btnNotes.Text = "Notes Mode: OFF";
                btnNotes.BackColor = SystemColors.Control;
            }
        }

        /// <summary>
        /// Plain N without modifiers toggles notes mode from anywhere in the form, before the
        /// focused control sees the key, so an N never reaches a cell. Unlike the button handler,
        /// this leaves btnNotes' back color unchanged.
        /// </summary>
        protected override bool ProcessCmdKey(
        ref Message msg,
        Keys keyData)
        {
            if (keyData == Keys.N)
            {
                NotesMode = !NotesMode;

                btnNotes.Text = NotesMode
                    ? "Notes Mode: ON"
                    : "Notes Mode: OFF";

                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Counts completions of board up to limit by backtracking; cells that are neither fixed
        /// nor -1 count as already decided. The board array is written during the search, and each
        /// cell tried is restored to -1 afterwards.
        /// </summary>
        private int CountSolutions(
        int[,] board,
        bool[,] @fixed,
        int limit)
        {
            int count = 0;

            SolveRecursive(
                board,
                @fixed,
                ref count,
                limit);

            return count;
        }
        /// <summary>
        /// Depth-first search: finds the first open cell (not fixed and equal to -1) in row-major
        /// order, tries every value from 0 to TargetSum, recurses only while
        /// PartialBoardStillPossible holds, and counts a board once no open cell remains and it
        /// passes IsValidCompletedBoard. It stops early once count reaches limit, so a limit of 2
        /// is enough to tell one solution from several.
        /// </summary>
        private void SolveRecursive(
         int[,] board,
         bool[,] @fixed,
         ref int count,
         int limit)
        {
            if (count >= limit)
                return;

            // The scan uses BoardSize while the checks use the board's own length, so the board
            // passed in must be BoardSize wide.
            int row = -1;
            int col = -1;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (!@fixed[r, c] && board[r, c] == -1)
                    {
                        row = r;
                        col = c;
                        break;
                    }
                }

                if (row != -1)
                    break;
            }

            if (row == -1)
            {
                if (IsValidCompletedBoard(board))
                    count++;

                return;
            }

            // Each open cell branches into TargetSum + 1 values, so with a target of 100 and k
            // open cells up to 101^k boards can be tried before pruning.
            for (int value = 0;
                 value <= TargetSum;
                 value++)
            {
                board[row, col] = value;

                if (PartialBoardStillPossible(board))
                {
                    SolveRecursive(
                        board,
                        @fixed,
                        ref count,
                        limit);
                }

                // Restoring -1 keeps the cell open for the caller's next trial value and leaves
                // the board as it was found.
                board[row, col] = -1;
            }
        }
        /// <summary>
        /// Checks row i and column i in the same pass; any value outside 0 to TargetSum, including
        /// a leftover -1, fails at once.
        /// </summary>
        private bool IsValidCompletedBoard(
            int[,] board)
        {
            int size = board.GetLength(0);

            for (int i = 0; i < size; i++)
            {
                int rowSum = 0;
                int colSum = 0;

                for (int j = 0; j < size; j++)
                {
                    int rowValue = board[i, j];
                    int colValue = board[j, i];

                    if (rowValue < 0 ||
                        rowValue > TargetSum)
                        return false;

                    if (colValue < 0 ||
                        colValue > TargetSum)
                        return false;

                    rowSum += rowValue;
                    colSum += colValue;
                }

                if (rowSum != TargetSum)
                    return false;

                if (colSum != TargetSum)
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Rejects a partial board as soon as any row or column already exceeds the target, cannot
        /// reach it even with every open cell at TargetSum, or is full with the wrong sum. A row
        /// holding 40, -1, -1 against 100 passes with sum 40 and maximum 240.
        /// </summary>
        private bool PartialBoardStillPossible(
            int[,] board)
        {
            int size = board.GetLength(0);

            for (int i = 0; i < size; i++)
            {
                int rowSum = 0;
                int rowEmpty = 0;

                for (int j = 0; j < size; j++)
                {
                    if (board[i, j] == -1)
                        rowEmpty++;
                    else
                        rowSum += board[i, j];
                }

                if (rowSum > TargetSum)
                    return false;

                // Each open cell can hold at most TargetSum, so this is the largest total the row
                // could still reach.
                int rowMaximum =
                    rowSum +
                    (rowEmpty * TargetSum);

                if (rowMaximum < TargetSum)
                    return false;

                if (rowEmpty == 0 &&
                    rowSum != TargetSum)
                    return false;
            }

            for (int j = 0; j < size; j++)
            {
                int colSum = 0;
                int colEmpty = 0;

                for (int i = 0; i < size; i++)
                {
                    if (board[i, j] == -1)
                        colEmpty++;
                    else
                        colSum += board[i, j];
                }

                if (colSum > TargetSum)
                    return false;

                int colMaximum =
                    colSum +
                    (colEmpty * TargetSum);

                if (colMaximum < TargetSum)
                    return false;

                if (colEmpty == 0 &&
                    colSum != TargetSum)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds this puzzle's clue counts to the session totals and rewrites the statistics panel;
        /// the uniqueness line runs CountSolutions on the full Solution grid, the same way
        /// GetSolutions does.
        /// </summary>
        private void UpdateGeneratorStatistics(
            int revealedCells,
            int hiddenCells,
            double generationMs)
        {
            TotalPuzzlesGenerated++;

            TotalCellsRevealed += revealedCells;
            TotalCellsHidden += hiddenCells;

            LastGenerationTime = generationMs;

            lblStats.Text =
                "Puzzle Generator Statistics" + Environment.NewLine +
                $"Puzzles Generated: {TotalPuzzlesGenerated}" +
                Environment.NewLine +
                $"Last Puzzle Revealed Cells: {revealedCells}" +
                Environment.NewLine +
                $"Last Puzzle Hidden Cells: {hiddenCells}" +
                Environment.NewLine +
                $"Total Revealed Cells: {TotalCellsRevealed}" +
                Environment.NewLine +
                $"Total Hidden Cells: {TotalCellsHidden}" +
                Environment.NewLine +
                $"Generation Time: {generationMs:0.00} ms" +
                Environment.NewLine +
                $"Unique Solutions: {CountSolutions(Solution, FixedCells, 2)}";
        }

        /// <summary>
        /// Entering creator mode builds a blank grid at the selected size in which every cell is
        /// editable, has answer 0 and handles double-clicks. Leaving it only changes the status
        /// text; the grid and its clue flags stay as they are, and the double-click handler then
        /// returns at once.
        /// </summary>
        private void TogglePuzzleCreator(
             object sender,
             EventArgs e)
        {
            CustomCreatorMode = !CustomCreatorMode;

            if (CustomCreatorMode)
            {
                // BoardSize is set before BuildGrid so the loops below and the double-click index
                // math use the new size.
                BoardSize = Convert.ToInt32(cboSize.Text);
                Solution = new int[BoardSize, BoardSize];
                BuildGrid(
                    Convert.ToInt32(cboSize.Text));

                for (var r = 0; r < BoardSize; r++)
                {
                    for (var c = 0; c < BoardSize; c++)
                    {
                        Grid[r, c].ReadOnly = false;
                        Grid[r, c].Text = "";

                        Grid[r, c].BackColor =
                            Color.LightCyan;

                        // A Tag of 0 gives the cell a numeric answer, so the coloring code in
                        // TextChanged can convert it.
                        Grid[r, c].Tag = 0;

                        Grid[r, c].DoubleClick +=
                            CreatorCellDoubleClick;
                    }
                }

                lblStatus.Text =
                    "Custom Puzzle Creator Enabled";
            }
            else
            {
                lblStatus.Text =
                    "Custom Puzzle Creator Disabled";
            }
        }

        /// <summary>
        /// Flips the clue flag of the double-clicked cell and recolors it; its position comes from
        /// the grid's row-major enumeration order, so index 6 on a 4×4 grid gives row 1, column 2.
        /// </summary>
        private void CreatorCellDoubleClick(
            object sender,
            EventArgs e)
        {
            if (!CustomCreatorMode)
                return;

            TextBox txt =
                (TextBox)sender;

            var index = Grid.Cast<TextBox>().ToList().IndexOf(txt);
            var row = index / BoardSize;
            var col = index % BoardSize;

            FixedCells[row, col] = !FixedCells[row, col];

            if (!FixedCells[row, col])
            {
                txt.BackColor =
                    Color.LightCyan;
            }
            else
            {
                txt.BackColor =
                    CurrentTheme.FixedCell;
            }
        }

        /// <summary>
        /// Writes a .cpz file: the size, the target, then one "value,clue" line per cell in
        /// row-major order. It refuses to run outside creator mode or on a grid whose rows and
        /// columns don't all reach the target.
        /// </summary>
        private void SaveCustomPuzzle(
         object sender,
         EventArgs e)
        {
            if (!CustomCreatorMode)
            {
                MessageBox.Show(
                    "Enable Puzzle Creator first.");

                return;
            }

            // Validation parses every cell before the dialog opens, so the parse inside the
            // writing loop finds only numbers.
            if (!ValidateCustomPuzzle())
            {
                MessageBox.Show(
                    "Rows and columns must equal " +
                    TargetSum);

                return;
            }

            SaveFileDialog sfd =
                new SaveFileDialog
                {
                    Filter =
                        "Custom Puzzle|*.cpz"
                };

            if (sfd.ShowDialog() !=
                DialogResult.OK)
            {
                return;
            }

            using (var sw =
                new StreamWriter(
                    sfd.FileName))
            {
                sw.WriteLine(BoardSize);
                sw.WriteLine(TargetSum);

                for (var r = 0;
                     r < BoardSize;
                     r++)
                {
                    for (var c = 0;
                         c < BoardSize;
                         c++)
                    {
                        if (!int.TryParse(
                            Grid[r, c].Text,
                            out var value))
                        {
                            MessageBox.Show(
                                "All cells must contain values.");

                            return;
                        }

                        var locked =
                            FixedCells[r, c];

                        sw.WriteLine(
                            $"{value},{locked}");
                    }
                }
            }

            lblStatus.Text =
                "Custom Puzzle Saved";
        }

        /// <summary>
        /// Returns false on the first unparsable cell or wrong row sum, then checks the columns;
        /// int.Parse in the column pass can't fail, because the row pass has already parsed every
        /// cell.
        /// </summary>
        private bool ValidateCustomPuzzle()
        {
            for (var r = 0;
                 r < BoardSize;
                 r++)
            {
                var sum = 0;

                for (var c = 0;
                     c < BoardSize;
                     c++)
                {
                    if (!int.TryParse(
                        Grid[r, c].Text,
                        out var value))
                    {
                        return false;
                    }

                    sum += value;
                }

                if (sum != TargetSum)
                    return false;
            }

            for (var c = 0;
                 c < BoardSize;
                 c++)
            {
                var sum = 0;

                for (var r = 0;
                     r < BoardSize;
                     r++)
                {
                    sum += int.Parse(
                        Grid[r, c].Text);
                }

                if (sum != TargetSum)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Fills and places the theme selector; "Random" makes GetTheme draw new colors on every
        /// call.
        /// </summary>
        private void InitializeThemes()
        {
            cboTheme.Items.AddRange(new object[]
            {
                "Classic",
                "Ocean",
                "Forest",
                "Purple",
                "Random"
            });

            cboTheme.SelectedIndex = 0;
            cboTheme.Left = 300;
            cboTheme.Top = 16;
            cboTheme.Width = 100;
            cboTheme.DropDownStyle =
                ComboBoxStyle.DropDownList;

            Controls.Add(cboTheme);
        }

        /// <summary>
        /// Maps a theme name to its colors, with unknown names falling back to the system-colored
        /// default. Random picks each channel from 50 to 255, so its colors are never close to
        /// black, and each call gives different colors.
        /// </summary>
        private ThemeInfo GetTheme(string themeName)
        {
            ThemeInfo info;
            switch (themeName)
            {
                case "Ocean":


                    info.FormBack = Color.LightBlue;
                    info.PanelBack = Color.AliceBlue;
                    info.FixedCell = Color.LightSkyBlue;
                    info.EditableCell = Color.White;
                    info.ButtonBack = Color.DeepSkyBlue;
                    info.LabelFore = Color.Navy;
                    break;

                case "Forest":

                    info.FormBack = Color.Honeydew;
                    info.PanelBack = Color.PaleGreen;
                    info.FixedCell = Color.LightGreen;
                    info.EditableCell = Color.White;
                    info.ButtonBack = Color.ForestGreen;
                    info.LabelFore = Color.DarkGreen;
                    break;

                case "Purple":

                    info.FormBack = Color.Lavender;
                    info.PanelBack = Color.Plum;
                    info.FixedCell = Color.MediumPurple;
                    info.EditableCell = Color.White;
                    info.ButtonBack = Color.MediumOrchid;
                    info.LabelFore = Color.Indigo;

                    break;

                case "Random":
                    {
                        info.FormBack = Color.FromArgb(rnd.Next(50, 256), rnd.Next(50, 256), rnd.Next(50, 256));
                        info.PanelBack = Color.FromArgb(rnd.Next(50, 256), rnd.Next(50, 256), rnd.Next(50, 256));
                        info.FixedCell = Color.FromArgb(rnd.Next(50, 256), rnd.Next(50, 256), rnd.Next(50, 256));
                        info.EditableCell = Color.White;
                        info.ButtonBack = Color.FromArgb(
                            rnd.Next(50, 256),
                            rnd.Next(50, 256),
                            rnd.Next(50, 256));
                        info.LabelFore = Color.Black;
                        break;
                    }

                default:

                    info.FormBack = SystemColors.Control;
                    info.PanelBack = Color.WhiteSmoke;
                    info.FixedCell = Color.LightYellow;
                    info.EditableCell = Color.White;
                    info.ButtonBack = SystemColors.Control;
                    info.LabelFore = Color.Black;

                    break;
            }

            return info;
        }

        /// <summary>
        /// Picks the colors for the selected theme and repaints the form, the panel, the form-level
        /// buttons, labels and combos, every grid cell and the total labels, then restyles the
        /// buttons. Grid cells get plain clue or editable colors, which clears any feedback
        /// coloring.
        /// </summary>
        private void ApplyTheme()
        {
            CurrentTheme = GetTheme(cboTheme.Text);
            BackColor = CurrentTheme.FormBack;
            pnl.BackColor = CurrentTheme.PanelBack;

            // Only the form's direct children are visited, so cells and total labels inside pnl
            // are handled separately below; buttons get the fixed blue rather than the theme's
            // ButtonBack.
            foreach (Control ctrl in Controls)
            {
                if (ctrl is Button b)
                {
                    b.FlatStyle = FlatStyle.Flat;
                    b.FlatAppearance.BorderSize = 0;
                    b.BackColor = Color.FromArgb(0, 120, 215);
                    b.ForeColor = Color.White;


                }
                else if (ctrl is Label)
                {
                    ctrl.ForeColor =
                        CurrentTheme.LabelFore;
                }
                else if (ctrl is ComboBox)
                {
                    ctrl.BackColor = Color.AliceBlue;
                    ctrl.ForeColor = CurrentTheme.LabelFore;
                }
            }

            // Grid is null until the first BuildGrid, and the label arrays likewise, hence these
            // guards.
            if (Grid != null)
            {
                for (var r = 0; r < BoardSize; r++)
                {
                    for (var c = 0; c < BoardSize; c++)
                    {
                        if (FixedCells[r, c])
                            Grid[r, c].BackColor =
                                CurrentTheme.FixedCell;
                        else
                            Grid[r, c].BackColor =
                                CurrentTheme.EditableCell;

                        Grid[r, c].ForeColor = Color.Black;
                    }
                }
            }

            if (RowTotalLabels != null)
            {
                foreach (var lbl in RowTotalLabels)
                {
                    if (lbl != null)
                        lbl.ForeColor =
                            CurrentTheme.LabelFore;
                }
            }

            if (ColumnTotalLabels != null)
            {
                foreach (var lbl in ColumnTotalLabels)
                {
                    if (lbl != null)
                        lbl.ForeColor =
                            CurrentTheme.LabelFore;
                }
            }
            // Re-rounds the listed buttons from their current sizes after the flat styling.
            StyleButtons();
        }

        private void ThemeChanged(
        object sender,
        EventArgs e)
        {
            ApplyTheme();
            SaveSelectedTheme();
        }
        /// <summary>
        /// Clips a control to a rounded rectangle; each AddArc box is radius × radius, so the
        /// visible corner radius is radius / 2. The region is built from the size at call time and
        /// doesn't follow later resizes.
        /// </summary>
        private void RoundControl(Control ctrl, int radius)
        {
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            path.StartFigure();

            path.AddArc(0, 0, radius, radius, 180, 90);
            path.AddArc(ctrl.Width - radius, 0, radius, radius, 270, 90);
            path.AddArc(ctrl.Width - radius, ctrl.Height - radius, radius, radius, 0, 90);
            path.AddArc(0, ctrl.Height - radius, radius, radius, 90, 90);

            path.CloseFigure();

            ctrl.Region = new Region(path);
        }

        /// <summary>
        /// Applies the flat look once: form font and background, blue flat buttons 38 pixels high
        /// with rounded corners and hover colors, flat combos, and a uniform font and color for
        /// form-level labels.
        /// </summary>
        private void ApplyModernUI()
        {
            Font = new Font("Segoe UI", 10);
            BackColor = Color.FromArgb(245, 247, 250);

            var buttons = new[]
            {
                btnNew, btnCheck, btnHint, btnSolve,
                btnSave, btnLoad, btnDaily,
                btnSolutions,
                btnNotes,
                btnCreatePuzzle,
                btnSaveCustom,
                btnProfile,
                btnLeaderboard,
                btnAnalyzer,
                btnMistakeLocator,
                btnHeatMap
            };

            foreach (var btn in buttons)
            {
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 0;

                btn.BackColor = Color.FromArgb(0, 120, 215);
                btn.ForeColor = Color.White;
                btn.Height = 38;

                RoundControl(btn, 12);

                // Each foreach iteration has its own btn variable, so every hover handler colors
                // the button it was attached to.
                btn.MouseEnter += (s, e) =>
                {
                    btn.BackColor = Color.FromArgb(0, 150, 255);
                };

                btn.MouseLeave += (s, e) =>
                {
                    btn.BackColor = Color.FromArgb(0, 120, 215);
                };
            }

            var combos = new[]
            {
                cboSize,
                cboDifficulty,
                cboTarget,
                cboTheme
            };

            foreach (var combo in combos)
            {
                combo.FlatStyle = FlatStyle.Flat;
                combo.Font = new Font("Segoe UI", 10);
            }

            // Only labels directly on the form are restyled, not the total labels inside the grid
            // panel.
            foreach (Control ctrl in Controls)
            {
                if (ctrl is Label)
                {
                    ctrl.Font =
                        new Font("Segoe UI Semibold", 10);

                    ctrl.ForeColor =
                        Color.FromArgb(40, 40, 40);
                }
            }

            pnl.BackColor = Color.White;


        }

        /// <summary>
        /// Restyles the listed buttons with the flat blue look and rebuilds their rounded regions
        /// from their current sizes; ApplyTheme calls it on every theme change.
        /// </summary>
        private void StyleButtons()
        {
            var buttons = new[]
            {
                btnNew, btnCheck, btnHint, btnSolve,
                btnSave, btnLoad, btnDaily,
                btnSolutions,
                btnNotes,
                btnCreatePuzzle,
                btnLeaderboard,
                btnSaveCustom,
                btnAnalyzer,
                btnMistakeLocator,
                btnHeatMap
            };

            foreach (var btn in buttons)
            {
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 0;
                btn.BackColor = Color.FromArgb(0, 120, 215);
                btn.ForeColor = Color.White;

                RoundControl(btn, 12);
            }

        }

        /// <summary>
        /// Records the position of the cell gaining focus and highlights its row and column; a box
        /// that isn't in the current grid changes nothing.
        /// </summary>
        private void GridCell_Enter(object sender, EventArgs e)
        {
            TextBox txt = (TextBox)sender;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (Grid[r, c] == txt)
                    {
                        HighlightRow = r;
                        HighlightCol = c;
                        HighlightSelectedRowColumn();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Losing focus restores the normal feedback colors; the highlight isn't cleared, so
        /// HighlightRow and HighlightCol keep the last position.
        /// </summary>
        private void GridCell_Leave(object sender, EventArgs e)
        {
            ResetGridColors();
        }

        /// <summary>
        /// Repaints the feedback colors first, then paints the focused row and column light blue
        /// and the focused cell a deeper blue, covering any feedback colors in those cells.
        /// </summary>
        private void HighlightSelectedRowColumn()
        {
            ResetGridColors();

            if (HighlightRow < 0 || HighlightCol < 0)
                return;

            for (int c = 0; c < BoardSize; c++)
            {
                if (c == HighlightCol)
                    continue;

                Grid[HighlightRow, c].BackColor =
                 RowColHighlightColor;
            }

            for (int r = 0; r < BoardSize; r++)
            {
                if (r == HighlightRow)
                    continue;

                Grid[r, HighlightCol].BackColor =
                    RowColHighlightColor;
            }

            Grid[HighlightRow, HighlightCol].BackColor =
                Color.FromArgb(180, 210, 255);
        }

        /// <summary>
        /// Recomputes every cell's color from scratch: theme colors for clue and blank cells, green
        /// for a correct entry, coral for a wrong or unparsable one, and then the row and column
        /// sum check on top.
        /// </summary>
        private void ResetGridColors()
        {
            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    TextBox txt = Grid[r, c];

                    if (FixedCells[r, c])
                        txt.BackColor = CurrentTheme.FixedCell;
                    else
                    {
                        if (string.IsNullOrWhiteSpace(txt.Text))
                            txt.BackColor = CurrentTheme.EditableCell;
                        else
                        {
                            if (int.TryParse(txt.Text,
                                             out int val))
                            {
                                if (val == Convert.ToInt32(
                                               txt.Tag))
                                    txt.BackColor =
                                        Color.LightGreen;
                                else
                                    txt.BackColor =
                                        Color.LightCoral;
                            }
                            else
                            {
                                txt.BackColor =
                                    Color.LightCoral;
                            }
                        }
                    }
                }
            }

            // Runs last so that its reset and its MistyRose tint decide the final colors of the
            // editable cells.
            ValidateRowsAndColumns();
        }

        /// <summary>
        /// Hides every cell and queues them in row-major order; FadeTimer then shows them a few at
        /// a time.
        /// </summary>
        private void StartPuzzleFadeIn()
        {
            FadeCells.Clear();

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    Grid[r, c].Visible = false;
                    FadeCells.Add(Grid[r, c]);
                }
            }

            FadeIndex = 0;
            FadeTimer.Start();
        }

        /// <summary>
        /// Shows up to four queued cells per 10 ms tick and stops once all are visible; an 81-cell
        /// board takes 21 ticks.
        /// </summary>
        private void FadePuzzleTick(object sender,
                            EventArgs e)
        {
            var cellsPerTick = 4;

            for (var i = 0;
                 i < cellsPerTick &&
                 FadeIndex < FadeCells.Count;
                 i++)
            {
                FadeCells[FadeIndex].Visible = true;
                FadeIndex++;
            }

            if (FadeIndex >= FadeCells.Count)
                FadeTimer.Stop();
        }

        /// <summary>
        /// Stores only the theme name, which LoadSelectedTheme reads back at startup.
        /// </summary>
        private void SaveSelectedTheme()
        {
            try
            {
                File.WriteAllText(
                    ThemeSettingsFile,
                    cboTheme.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to save theme." +
                    Environment.NewLine +
                    ex.Message);
            }
        }
        /// <summary>
        /// Trimming removes the trailing whitespace around the stored name, and only names already
        /// in the selector are applied, so unknown text leaves the default selection.
        /// </summary>
        private void LoadSelectedTheme()
        {
            try
            {
                if (File.Exists(ThemeSettingsFile))
                {
                    var savedTheme =
                        File.ReadAllText(
                            ThemeSettingsFile).Trim();

                    if (cboTheme.Items.Contains(
                        savedTheme))
                    {
                        cboTheme.Text =
                            savedTheme;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to load saved theme." +
                    Environment.NewLine +
                    ex.Message);
            }
        }
        /// <summary>
        /// Averages the score over wins and computes the win rate over games played; a total of
        /// 2400 over 3 wins gives 800, and 3 wins in 4 games gives 75.0%. The hint and mistake
        /// lines describe the current puzzle, not lifetime totals.
        /// </summary>
        private void UpdatePlayerProfile()
        {
            var averageScore = 0;
            if (GamesWon > 0)
                averageScore =
                    (int)Math.Round(
                        (double)TotalScore /
                        GamesWon);

            var winRate = 0.0;

            if (GamesPlayed > 0)
                winRate =
                    (double)GamesWon /
                    GamesPlayed * 100.0;

            // The hh format shows only the hours component, so a total of 25 hours reads 01:00:00.
            lblPlayerProfile.Text =
                "PLAYER PROFILE" + Environment.NewLine +

                "Name: " + PlayerName +
                Environment.NewLine +

                "Games Played: " +
                GamesPlayed +
                Environment.NewLine +

                "Games Won: " +
                GamesWon +
                Environment.NewLine +

                $"Win Rate: {winRate:0.0}%" +
                Environment.NewLine +

                "Best Score: " +
                BestScore +
                Environment.NewLine +

                "Average Score: " +
                averageScore +
                Environment.NewLine +

                "Hints Used: " + HintsUsed + Environment.NewLine +
                "Mistakes: " + MistakesMade + Environment.NewLine +
                "Achievements: " + string.Join(", ", Achievements) + Environment.NewLine +

            "Total Time: " +
            TimeSpan
                .FromSeconds(TotalTimePlayed)
                .ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// Refreshes the profile text before showing it, so the dialog reflects the current
        /// puzzle's hints and mistakes.
        /// </summary>
        private void ShowPlayerProfile(
        object sender,
        EventArgs e)
        {
            UpdatePlayerProfile();

            MessageBox.Show(
                lblPlayerProfile.Text,
                "Player Profile",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Writes seven lines in the fixed order LoadProfile expects: name, games played, games
        /// won, total score, best score, total seconds, and the comma-joined achievements.
        /// </summary>
        private void SaveProfile()
        {
            using (var writer =
                new StreamWriter(ProfileFile))
            {
                writer.WriteLine(PlayerName);
                writer.WriteLine(GamesPlayed);
                writer.WriteLine(GamesWon);
                writer.WriteLine(TotalScore);
                writer.WriteLine(BestScore);
                writer.WriteLine(TotalTimePlayed);
                writer.WriteLine(string.Join(",", Achievements));
            }
        }

        /// <summary>
        /// Reads the profile by fixed line position; the achievements line is optional, and empty
        /// entries are dropped when it is split.
        /// </summary>
        private void LoadProfile()
        {
            if (!File.Exists(ProfileFile))
                return;

            var lines = File.ReadAllLines(ProfileFile);

            PlayerName = lines[0];
            GamesPlayed = int.Parse(lines[1]);
            GamesWon = int.Parse(lines[2]);
            TotalScore = int.Parse(lines[3]);
            BestScore = int.Parse(lines[4]);
            TotalTimePlayed = int.Parse(lines[5]);
            if (lines.Length > 6)
                Achievements = new HashSet<string>(lines[6].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            UpdatePlayerProfile();
        }

        /// <summary>
        /// Saves the profile whenever the form closes, before the base class finishes closing.
        /// </summary>
        protected override void OnFormClosing(
            FormClosingEventArgs e)
        {
            SaveProfile();

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Adds an achievement and announces it only the first time; an achievement that is already
        /// unlocked is ignored silently.
        /// </summary>
        private void UnlockAchievement(string achievementName)
        {
            if (Achievements.Contains(achievementName))
                return;

            Achievements.Add(achievementName);

            MessageBox.Show(
                "🏆 Achievement Unlocked!" +
                Environment.NewLine +
                achievementName,
                "Achievement",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Called right after a win has been counted: first win, tenth or later win, a finish under
        /// 60 seconds, and a game with no hints and no mistakes each unlock once.
        /// </summary>
        private void CheckAchievements(int score)
        {
            if (GamesWon == 1)
                UnlockAchievement(ACH_FIRST_WIN);

            if (GamesWon >= 10)
                UnlockAchievement(ACH_PUZZLE_MASTER);

            if (ElapsedSeconds < 60)
                UnlockAchievement(ACH_SPEED_RUNNER);

            if (HintsUsed == 0 &&
                MistakesMade == 0)
                UnlockAchievement(ACH_PERFECT_GAME);
        }

        /// <summary>
        /// Appends the new entry, re-sorts by score descending and then time ascending, keeps the
        /// top ten and saves; a score that ties the tenth entry but took longer drops out at once.
        /// </summary>
        private void AddLeaderboardScore(
            string player,
            int score,
            int timeSeconds)
        {
            var entry = new LeaderboardEntry
            {
                Player = player,
                Score = score,
                TimeSeconds = timeSeconds
            };

            Leaderboard.Add(entry);

            Leaderboard = Leaderboard
                .OrderByDescending(x => x.Score)
                .ThenBy(x => x.TimeSeconds)
                .Take(10)
                .ToList();

            SaveLeaderboard();
        }

        /// <summary>
        /// Writes one Player|Score|TimeSeconds line per entry, in ranked order.
        /// </summary>
        private void SaveLeaderboard()
        {
            try
            {
                using (var writer =
                    new StreamWriter(LeaderboardFile))
                {
                    foreach (var entry in Leaderboard)
                    {
                        writer.WriteLine(
                            $"{entry.Player}|" +
                            $"{entry.Score}|" +
                            $"{entry.TimeSeconds}");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to save leaderboard." +
                    Environment.NewLine +
                    ex.Message);
            }
        }

        /// <summary>
        /// Lines that don't split into exactly three parts are skipped, so a name containing '|'
        /// isn't loaded; a number that fails to parse ends the loading, keeping the entries read so
        /// far.
        /// </summary>
        private void LoadLeaderboard()
        {
            Leaderboard.Clear();

            if (!File.Exists(LeaderboardFile))
                return;

            try
            {
                var lines =
                    File.ReadAllLines(LeaderboardFile);

                foreach (var line in lines)
                {
                    var parts = line.Split('|');

                    if (parts.Length == 3)
                    {
                        var entry =
                            new LeaderboardEntry
                            {
                                Player = parts[0],
                                Score = int.Parse(parts[1]),
                                TimeSeconds =
                                    int.Parse(parts[2])
                            };

                        Leaderboard.Add(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to load leaderboard." +
                    Environment.NewLine +
                    ex.Message);
            }
        }

        /// <summary>
        /// Lists the entries in stored order, which is already ranked; times use mm:ss.
        /// </summary>
        private void ShowLeaderboard(
             object sender,
             EventArgs e)
        {
            if (Leaderboard.Count == 0)
            {
                MessageBox.Show(
                    "No scores recorded yet.");

                return;
            }

            var output =
                new System.Text.StringBuilder();

            output.AppendLine(
                "TOP 10 SCORES");
            output.AppendLine();

            var rank = 1;

            foreach (var entry in Leaderboard)
            {
                var time =
                    TimeSpan.FromSeconds(
                        entry.TimeSeconds);

                output.AppendLine(
                    $"{rank}. {entry.Player}  " +
                    $"Score: {entry.Score}  " +
                    $"Time: {time:mm\\:ss}");

                rank++;
            }

            MessageBox.Show(
                output.ToString(),
                "Leaderboard",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Builds a text report on the current board: cell counts, completed lines, a uniqueness
        /// check, a difficulty estimate, recommendations, solve chance, star rating and quality
        /// score.
        /// </summary>
        private void AnalyzePuzzle(
         object sender,
         EventArgs e)
        {
            var emptyCells = 0;
            var correctCells = 0;
            var incorrectCells = 0;

            var completedRows = 0;
            var completedColumns = 0;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (FixedCells[r, c])
                        continue;

                    var text = Grid[r, c].Text;

                    if (string.IsNullOrWhiteSpace(text))
                    {
                        emptyCells++;
                        continue;
                    }

                    if (int.TryParse(text, out var value))
                    {
                        if (value ==
                            Convert.ToInt32(Grid[r, c].Tag))
                        {
                            correctCells++;
                        }
                        else
                        {
                            incorrectCells++;
                        }
                    }
                    else
                    {
                        incorrectCells++;
                    }
                }
            }

            for (int r = 0; r < BoardSize; r++)
            {
                var sum = 0;
                var valid = true;

                for (int c = 0; c < BoardSize; c++)
                {
                    if (!int.TryParse(
                        Grid[r, c].Text,
                        out var value))
                    {
                        valid = false;
                        break;
                    }

                    sum += value;
                }

                if (valid && sum == TargetSum)
                    completedRows++;
            }

            for (int c = 0; c < BoardSize; c++)
            {
                var sum = 0;
                var valid = true;

                for (int r = 0; r < BoardSize; r++)
                {
                    if (!int.TryParse(
                        Grid[r, c].Text,
                        out var value))
                    {
                        valid = false;
                        break;
                    }

                    sum += value;
                }

                if (valid && sum == TargetSum)
                    completedColumns++;
            }

            var editableCells = 0;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (!FixedCells[r, c])
                        editableCells++;
                }
            }

            var completion = 0;

            if (editableCells > 0)
                completion = (int)Math.Round(
                    (double)correctCells /
                    editableCells * 100);

            // Any exception from the solution count is reported as "Unknown" instead of ending the
            // report.
            string uniqueSolution;

            try
            {
                var solutionCount =
                    CountSolutions(
                        Solution,
                        FixedCells,
                        2);

                if (solutionCount == 1)
                    uniqueSolution = "Yes";
                else
                    uniqueSolution =
                        "No (" +
                        solutionCount +
                        " solutions)";
            }
            catch
            {
                uniqueSolution = "Unknown";
            }

            // Weighs empty cells 1, wrong entries 5 and each unfinished row 3; on a 4×4 board with
            // 5 empty, 1 wrong and 1 completed row: 5 + 5 + 9 = 19, which is Easy.
            var difficultyScore =
                emptyCells +
                incorrectCells * 5 +
                (BoardSize - completedRows) * 3;

            string estimatedDifficulty;

            if (difficultyScore < 20)
                estimatedDifficulty = "Easy";
            else if (difficultyScore < 50)
                estimatedDifficulty = "Medium";
            else if (difficultyScore < 80)
                estimatedDifficulty = "Hard";
            else
                estimatedDifficulty = "Expert";

            var recommendations =
                GetRowColumnRecommendations();

            var solveProbability =
                CalculateSolveProbability();

            var rating =
                CalculatePuzzleRating();

            var qualityScore =
                GetGenerationQualityScore();

            var report =
            "PUZZLE ANALYZER" + Environment.NewLine +
            "====================" +
            Environment.NewLine +

            "Board Size: " +
            BoardSize + "x" + BoardSize +
            Environment.NewLine +

            "Target Sum: " +
            TargetSum +
            Environment.NewLine +
            Environment.NewLine +

            "Empty Cells: " +
            emptyCells +
            Environment.NewLine +

            "Correct Entries: " +
            correctCells +
            Environment.NewLine +

            "Incorrect Entries: " +
            incorrectCells +
            Environment.NewLine +

            "Completion: " +
            completion +
            "%" +
            Environment.NewLine +
            Environment.NewLine +

            "Rows Completed: " +
            completedRows +
            "/" +
            BoardSize +
            Environment.NewLine +

            "Columns Completed: " +
            completedColumns +
            "/" +
            BoardSize +
            Environment.NewLine +
            Environment.NewLine +

            "Unique Solution: " +
            uniqueSolution +
            Environment.NewLine +

            "Estimated Difficulty: " +
            estimatedDifficulty +
            Environment.NewLine +
            Environment.NewLine +

            "Hints Used: " +
            HintsUsed +
            Environment.NewLine +

            "Mistakes Made: " +
            MistakesMade +
            Environment.NewLine +

            "Elapsed Time: " +
            TimeSpan
            .FromSeconds(ElapsedSeconds)
            .ToString(@"mm\:ss");

            report +=
                Environment.NewLine +
                Environment.NewLine +
                "Recommendations" +
                Environment.NewLine +
                "--------------------" +
                Environment.NewLine +
                recommendations;
            report +=
                Environment.NewLine +
                "Solve Probability: " +
                solveProbability +
                "%";

            report +=
                Environment.NewLine +
                "Puzzle Rating: " +
                GetStarRating(rating);
            report +=
             Environment.NewLine +
             "Quality: " +
             qualityScore.ToString();

            MessageBox.Show(
                report,
                "Puzzle Analyzer",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Recommends the row and the column that still have an unparsed cell and whose parsed sum
        /// is closest to the target, with ties keeping the first. The detected-mistake count is
        /// appended only when such a column exists.
        /// </summary>
        private string GetRowColumnRecommendations()
        {
            var bestRow = -1;
            var bestRowDistance = int.MaxValue;

            var bestColumn = -1;
            var bestColumnDistance = int.MaxValue;

            for (int r = 0; r < BoardSize; r++)
            {
                var sum = 0;
                var empty = 0;

                for (int c = 0; c < BoardSize; c++)
                {
                    if (int.TryParse(
                        Grid[r, c].Text,
                        out var value))
                    {
                        sum += value;
                    }
                    else
                    {
                        empty++;
                    }
                }

                if (empty > 0)
                {
                    var distance =
                        Math.Abs(TargetSum - sum);

                    if (distance < bestRowDistance)
                    {
                        bestRowDistance = distance;
                        bestRow = r;
                    }
                }
            }

            for (int c = 0; c < BoardSize; c++)
            {
                var sum = 0;
                var empty = 0;

                for (int r = 0; r < BoardSize; r++)
                {
                    if (int.TryParse(
                        Grid[r, c].Text,
                        out var value))
                    {
                        sum += value;
                    }
                    else
                    {
                        empty++;
                    }
                }

                if (empty > 0)
                {
                    var distance =
                        Math.Abs(TargetSum - sum);

                    if (distance < bestColumnDistance)
                    {
                        bestColumnDistance = distance;
                        bestColumn = c;
                    }
                }
            }

            var result = "";

            if (bestRow >= 0)
            {
                result +=
                    "Recommended Row: " +
                    (bestRow + 1) +
                    Environment.NewLine +
                    "Needs approximately " +
                    bestRowDistance +
                    " more points." +
                    Environment.NewLine +
                    Environment.NewLine;
            }

            if (bestColumn >= 0)
            {
                result +=
                    "Recommended Column: " +
                    (bestColumn + 1) +
                    Environment.NewLine +
                    "Needs approximately " +
                    bestColumnDistance +
                    " more points.";
                var mistakes = CountMistakes();

                result +=
                    Environment.NewLine +
                    "Detected Mistakes: " +
                    mistakes;
            }

            return result;
        }

        /// <summary>
        /// Marks only the first editable cell, in row-major order, whose number differs from its
        /// answer; the flag breaks out of both loops after the first message.
        /// </summary>
        private void LocateMistakes(object sender, EventArgs e)
        {
            bool found = false;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (FixedCells[r, c])
                        continue;

                    if (int.TryParse(Grid[r, c].Text, out var value))
                    {
                        if (value != Convert.ToInt32(Grid[r, c].Tag))
                        {
                            Grid[r, c].BackColor = Color.Gold;

                            MessageBox.Show(
                                $"Possible mistake near Row {r + 1}, Column {c + 1}",
                                "Mistake Locator");

                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                    break;
            }

            if (!found)
            {
                MessageBox.Show(
                    "No obvious mistakes found.",
                    "Mistake Locator");
            }
        }

        /// <summary>
        /// Marks every wrong numeric entry in orange-red and lists all of them in one message;
        /// blank and unparsable cells are skipped.
        /// </summary>
        private void LocateAllMistakes(object sender, EventArgs e)
        {
            var mistakes = new List<string>();

            for (var r = 0; r < BoardSize; r++)
            {
                for (var c = 0; c < BoardSize; c++)
                {
                    if (FixedCells[r, c])
                        continue;

                    if (string.IsNullOrWhiteSpace(Grid[r, c].Text))
                        continue;

                    if (int.TryParse(Grid[r, c].Text, out var value))
                    {
                        var correct =
                            Convert.ToInt32(Grid[r, c].Tag);

                        if (value != correct)
                        {
                            Grid[r, c].BackColor = Color.OrangeRed;
                            Grid[r, c].ForeColor = Color.White;

                            mistakes.Add(
                                $"Row {r + 1}, Column {c + 1}");
                        }
                    }
                }
            }

            if (mistakes.Count == 0)
            {
                MessageBox.Show("No mistakes found.",
                    "Mistake Locator");

                return;
            }

            MessageBox.Show(
                $"{mistakes.Count} mistake(s) found." +
                Environment.NewLine +
                string.Join(Environment.NewLine, mistakes),
                "Mistake Locator");
        }

        /// <summary>
        /// Counts editable cells holding a number that differs from its answer; blank or unparsable
        /// cells don't count.
        /// </summary>
        private int CountMistakes()
        {
            int count = 0;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (FixedCells[r, c])
                        continue;

                    if (int.TryParse(Grid[r, c].Text, out var value))
                    {
                        if (value != Convert.ToInt32(Grid[r, c].Tag))
                            count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Starts from the share of editable cells answered correctly and subtracts 8 per wrong
        /// entry, 5 per hint and 1 per 30 seconds, then clamps to 0–100. With 10 editable cells, 6
        /// correct, 1 wrong, 2 hints and 90 seconds: 60 - 8 - 10 - 3 = 39. A board with no editable
        /// cells returns 100.
        /// </summary>
        private int CalculateSolveProbability()
        {
            int editable = 0;
            int correct = 0;
            int mistakes = 0;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (FixedCells[r, c])
                        continue;

                    editable++;

                    if (int.TryParse(Grid[r, c].Text, out int value))
                    {
                        if (value == Convert.ToInt32(Grid[r, c].Tag))
                            correct++;
                        else
                            mistakes++;
                    }
                }
            }

            if (editable == 0)
                return 100;

            double baseScore = (double)correct / editable * 100.0;

            double mistakePenalty = mistakes * 8;
            double hintPenalty = HintsUsed * 5;
            double timePenalty = ElapsedSeconds / 30.0;

            double final = baseScore - mistakePenalty - hintPenalty - timePenalty;

            if (final < 0) final = 0;
            if (final > 100) final = 100;

            return (int)Math.Round(final);
        }

        /// <summary>
        /// Colors the chance green from 80, orange from 50, and red below that.
        /// </summary>
        private void UpdateSolveProbability()
        {
            int probability = CalculateSolveProbability();

            lblProbability.Text = $"Solve Chance: {probability}%";

            if (probability >= 80)
                lblProbability.ForeColor = Color.Green;
            else if (probability >= 50)
                lblProbability.ForeColor = Color.DarkOrange;
            else
                lblProbability.ForeColor = Color.Red;
        }

        /// <summary>
        /// Sums points for board size (5 per side), difficulty, the number of hidden cells, and 15
        /// if the solution count is exactly 1, then maps the total to 1–5 stars. A 5×5 Medium board
        /// with 12 hidden cells and a unique count gives 25 + 15 + 12 + 15 = 67, which is 3 stars.
        /// </summary>
        private int CalculatePuzzleRating()
        {
            int rating = 0;

            // Bigger puzzles = higher rating
            rating += BoardSize * 5;

            // Difficulty setting
            switch (cboDifficulty.Text)
            {
                case "Easy":
                    rating += 5;
                    break;

                case "Medium":
                    rating += 15;
                    break;

                case "Hard":
                    rating += 25;
                    break;

                case "Expert":
                    rating += 35;
                    break;
            }

            // Fewer clues = harder puzzle
            int hiddenCells = 0;

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (!FixedCells[r, c])
                        hiddenCells++;
                }
            }

            rating += hiddenCells;

            // Unique puzzle bonus
            try
            {
                int solutions =
                    CountSolutions(
                        Solution,
                        FixedCells,
                        2);

                // Exceptions from the count are ignored, leaving the rating without the bonus.
                if (solutions == 1)
                    rating += 15;
            }
            catch { }

            // Map score to stars
            if (rating < 30) return 1;
            if (rating < 50) return 2;
            if (rating < 70) return 3;
            if (rating < 90) return 4;

            return 5;
        }

        /// <summary>
        /// Builds five symbols, with filled stars up to the given count; 3 gives ★★★☆☆.
        /// </summary>
        private string GetStarRating(int stars)
        {
            string result = "";

            for (int i = 1; i <= 5; i++)
            {
                result += (i <= stars) ? "★" : "☆";
            }

            return result;
        }

        private void UpdatePuzzleRating()
        {
            int rating = CalculatePuzzleRating();

            lblPuzzleRating.Text =
                "Puzzle Rating: " +
                GetStarRating(rating);
        }

        /// <summary>
        /// Repaints the normal colors, then grades each editable cell: 0 for a correct entry
        /// (green), 5 for a blank or unparsable one (gold), and 10 for a wrong number (orange-red
        /// with white text).
        /// </summary>
        private void ShowHeatMap(object sender, EventArgs e)
        {
            ResetGridColors();

            for (int r = 0; r < BoardSize; r++)
            {
                for (int c = 0; c < BoardSize; c++)
                {
                    if (FixedCells[r, c])
                        continue;

                    int score = 0;

                    if (string.IsNullOrWhiteSpace(Grid[r, c].Text))
                    {
                        score += 5;
                    }
                    else
                    {
                        if (int.TryParse(Grid[r, c].Text, out int value))
                        {
                            if (value != Convert.ToInt32(Grid[r, c].Tag))
                                score += 10;
                        }
                        else
                            score += 5;
                    }

                    if (score == 0)
                        Grid[r, c].BackColor = Color.LightGreen;

                    else if (score <= 4)
                        Grid[r, c].BackColor = Color.LightYellow;

                    else if (score <= 8)
                        Grid[r, c].BackColor = Color.Gold;

                    else
                    {
                        Grid[r, c].BackColor = Color.OrangeRed;
                        Grid[r, c].ForeColor = Color.White;
                    }
                }
            }

            MessageBox.Show(
                "Heat Map Generated" + Environment.NewLine + Environment.NewLine +
                "Green = Solved" + Environment.NewLine +
                "Yellow = Easy" + Environment.NewLine +
                "Gold = Needs Attention" + Environment.NewLine +
                "Red = Likely Problem Area");
          }

        /// <summary>
        /// Counts the blank cells in one row.
        /// </summary>
        private int GetRowHeat(int row)
        {
            int empty = 0;

            for (int c = 0; c < BoardSize; c++)
                if (string.IsNullOrWhiteSpace(Grid[row, c].Text))
                    empty++;

            return empty;
        }

        /// <summary>
        /// Maps the solution count (limited to 2) to 100 for exactly one, 50 for two, and 0
        /// otherwise.
        /// </summary>
        private int GetUniquenessScore()
        {
            var count = CountSolutions(Solution, FixedCells, 2);

            if (count == 1)
                return 100;

            if (count == 2)
                return 50;

            return 0;
        }

        /// <summary>
        /// Scores the share of clue cells, favouring 20–40%: 9 clues on a 5×5 board is 0.36, which
        /// scores 100.
        /// </summary>
        private int GetClueDensityScore()
        {
            var clues = 0;
            var total = BoardSize * BoardSize;

            for (var r = 0; r < BoardSize; r++)
                for (var c = 0; c < BoardSize; c++)
                    if (FixedCells[r, c])
                        clues++;

            double ratio = (double)clues / total;

            if (ratio >= 0.6)
                return 60;
            else if (ratio >= 0.4)
                return 80;
            else if (ratio >= 0.2)
                return 100;
            else
                return 70;
        }

        /// <summary>
        /// Scores how evenly the clues spread across rows, losing 15 points per unit between the
        /// busiest and emptiest row; row counts from 1 to 4 give a spread of 3 and a score of 55.
        /// </summary>
        private int GetDistributionScore()
        {
            var maximum = 0;
            var minimum = int.MaxValue;

            for (var r = 0; r < BoardSize; r++)
            {
                var count = 0;

                for (var c = 0; c < BoardSize; c++)
                    if (FixedCells[r, c])
                        count++;

                maximum = Math.Max(maximum, count);
                minimum = Math.Min(minimum, count);
            }

            var spread = maximum - minimum;

            return Math.Max(0, 100 - (spread * 15));
        }

        /// <summary>
        /// Measures 180-degree symmetry of the clue pattern by comparing each cell with its rotated
        /// partner; each pair counts twice, and a center cell always matches itself. On 3×3 with a
        /// single clue at a corner, 7 of 9 cells match, which gives 78.
        /// </summary>
        private int GetSymmetryScore()
        {
            var matches = 0;
            var total = 0;

            for (var r = 0; r < BoardSize; r++)
            {
                for (var c = 0; c < BoardSize; c++)
                {
                    var mirrorRow = BoardSize - 1 - r;
                    var mirrorCol = BoardSize - 1 - c;

                    total++;

                    if (FixedCells[r, c] ==
                        FixedCells[mirrorRow, mirrorCol])
                    {
                        matches++;
                    }
                }
            }

            return (int)Math.Round((double)matches / total * 100);
        }

        /// <summary>
        /// Scores the hidden share, favouring 40–60%; exactly 50% hidden gives 100.
        /// </summary>
        private int GetDifficultyBalanceScore()
        {
            var hiddenCells = 0;

            for (var r = 0; r < BoardSize; r++)
                for (var c = 0; c < BoardSize; c++)
                    if (!FixedCells[r, c])
                        hiddenCells++;

            var percentage =
                (double)hiddenCells / (BoardSize * BoardSize);

            if (percentage < 0.2)
                return 40;
            else if (percentage < 0.4)
                return 80;
            else if (percentage < 0.6)
                return 100;
            else
                return 70;
        }

        /// <summary>
        /// Combines the five scores with weights 35/20/15/10/20, rounding after each step; inputs
        /// 100, 80, 85, 60, 100 give 35, 51, 64 (from 63.75), 70 and 90.
        /// </summary>
        private int GetGenerationQualityScore()
        {
            var score = 0;

            score = (int)Math.Round(score + GetUniquenessScore() * 0.35);
            score = (int)Math.Round(score + GetClueDensityScore() * 0.20);
            score = (int)Math.Round(score + GetDistributionScore() * 0.15);
            score = (int)Math.Round(score + GetSymmetryScore() * 0.10);
            score = (int)Math.Round(score + GetDifficultyBalanceScore() * 0.20);

            return Math.Min(score, 100);
        }

        /// <summary>
        /// Maps a 0–100 quality score to a letter grade, with anything under 60 labelled for
        /// improvement.
        /// </summary>
        private string GetQualityGrade(int score)
        {
            if (score >= 90)
                return "A+";

            if (score >= 80)
                return "A";

            if (score >= 70)
                return "B";

            if (score >= 60)
                return "C";

            return "Needs Improvement";
        }        




    }
}
