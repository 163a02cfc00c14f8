/*
 * Tests SeaBattles by driving its static state through the Screen helper, which runs the game loop
 * on a thread and calls the mouse handler the loop installs. Most tests open a Screen in a using
 * block, click menu words or board cells, and then assert on Program's static fields or on pixels
 * read from the open form. One test instead starts the built program under mono and clicks its
 * window with xdotool. Disposing each Screen stops the loop before the next test, which matters
 * because all tests share Program's fields.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static SeaBattles.Program;
using static SeaBattles.Tests.Screen;

namespace SeaBattles.Tests
{
	public class JobTests
	{
		static readonly Color Blue = ColorTranslator.FromHtml("#1E3CFF");

		/// <summary>
		/// Ignores rows whose first column is 0, so unused rows drop out, and builds a set so order
		/// and repeats don't matter: {{4,3},{0,0},{5,5}} gives {(4,3),(5,5)}.
		/// </summary>
		static HashSet<(int, int)> Cells(int[,] list)
		{
			var cells = new HashSet<(int, int)>();
			for (int k = 0; k < list.GetLength(0); k++)
				if (list[k, 0] != 0)
					cells.Add((list[k, 0], list[k, 1]));
			return cells;
		}

		/// <summary>
		/// Compares ARGB values because Color equality also compares names, so a named colour never
		/// equals a pixel read back from a bitmap.
		/// </summary>
		static void AssertColor(Color expected, Color actual) => Assert.Equal(expected.ToArgb(), actual.ToArgb());

		/// <summary>
		/// The anchored pattern matches only windows titled exactly "Sea Battles". Each output line
		/// holds one window id, and empty output gives an empty array.
		/// </summary>
		static string[] Windows()
		{
			var xdotool = Process.Start(new ProcessStartInfo("xdotool", "search --name \"^Sea Battles$\"") { UseShellExecute = false, RedirectStandardOutput = true });
			string output = xdotool.StandardOutput.ReadToEnd();
			xdotool.WaitForExit();
			return output.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
		}

		[Fact]
		public void StartShowsTheWindowAndВыходEndsTheProgram()
		{
			// Takes a snapshot of existing windows first, so the set difference below finds only
			// the window the new process opens.
			string[] before = Windows();
			var program = Process.Start(new ProcessStartInfo("mono", "SeaBattles.exe") { UseShellExecute = false, WorkingDirectory = Directory.GetCurrentDirectory() });
			try
			{
				string window = null;
				// Polls 300 times at 100 ms each, about 30 seconds, before the assertion gives up.
				for (int wait = 0; wait < 300 && window == null; wait++)
				{
					Thread.Sleep(100);
					window = Windows().Except(before).FirstOrDefault();
				}
				Assert.NotNull(window);
				for (int click = 0; click < 10 && !program.HasExited; click++)
				{
					// The y value is 800*15/100*4-5 = 475, the fourth menu row of ClickMenu for a
					// window 800 high. The click repeats in case it arrives before the program
					// handles clicks.
					Process.Start("xdotool", $"mousemove --window {window} 900 {800 * 15 / 100 * 4 - 5} click 1").WaitForExit();
					program.WaitForExit(3000);
				}
				Assert.True(program.HasExited);
				Assert.Equal(0, program.ExitCode);
			}
			finally
			{
				// Runs in finally so a failed assertion doesn't leave the program running.
				if (!program.HasExited)
					program.Kill();
			}
		}

		[Fact]
		public void RulesAndBack()
		{
			using (var screen = new Screen())
			{
				screen.ClickMenu(3);
				Assert.Equal(4, whatdo);
				screen.ClickBack();
				Assert.Equal(1, whatdo);
			}
		}

		[Fact]
		public void BackgroundColourChangesAndStays()
		{
			using (var screen = new Screen())
			{
				screen.ClickMenu(2);
				Assert.Equal(3, whatdo);
				screen.ClickLeft();
				Assert.Equal(4, shownColor);
				AssertColor(Color.Purple, Pixel(W - 5, 5));
				screen.ClickBack();
				Assert.Equal(1, whatdo);
				AssertColor(Color.Purple, Pixel(W - 5, 5));
			}
		}

		[Fact]
		public void ColourAndPlayerCountersWrapAround()
		{
			using (var screen = new Screen())
			{
				screen.ClickMenu(2);
				// From a new Screen, right gives colour 1 and left from there gives 5, so the
				// counter wraps within 1..5. The player counter below wraps within 2..4.
				screen.ClickRight();
				Assert.Equal(1, shownColor);
				AssertColor(Color.Pink, bgcolor);
				screen.ClickLeft();
				Assert.Equal(5, shownColor);
				AssertColor(Color.DarkKhaki, bgcolor);
				screen.ClickBack();
				screen.ClickMenu(1);
				screen.ClickLeft();
				Assert.Equal(4, klgamers);
				screen.ClickRight();
				Assert.Equal(2, klgamers);
			}
		}

		[Fact]
		public void GameSetupCountsPlayersAndGoesBack()
		{
			using (var screen = new Screen())
			{
				screen.ClickMenu(1);
				Assert.Equal(2, whatdo);
				screen.ClickRight();
				Assert.Equal(3, klgamers);
				screen.ClickBack();
				Assert.Equal(1, whatdo);
			}
		}

		[Fact]
		public void NewGameOfFourPlayersSetsUpTheBoard()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(4);
				Assert.Equal(6, whatdo);
				Assert.Equal(new[] { 1, 1, 1, 1 }, players);
				Assert.Equal(1, cheyhod);
				Assert.InRange(nowWind, 1, 8);
				// Checks the four corner cells of the 20-by-20 board after setup.
				Assert.Equal(new[] { 110010, 210010, 310010, 410010 }, new[] { a[1, 1], a[20, 20], a[1, 20], a[20, 1] });
				// Cell*3+Cell/2 is the centre of column and row 4, matching the arithmetic in
				// ClickCell.
				AssertColor(Blue, Pixel(Cell * 3 + Cell / 2, Cell * 3 + Cell / 2));
			}
		}

		[Fact]
		public void SelectingAShipShowsWhereItCanGoAndWhomItCanShoot()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				// Fixes the wind so the reachable cells don't depend on the random wind chosen
				// when the game starts.
				nowWind = 1;
				a[5, 5] = 211811;
				screen.ClickCell(4, 4);
				Assert.Equal((4, 4), (xvud, yvud));
				Assert.Contains((4, 3), Cells(ArrVozHod));
				Assert.Equal(new[] { (5, 5) }, Cells(Enemies));
			}
		}

		[Fact]
		public void AFortAnEnemyShipOrWaterSelectsNothing()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				foreach (var (x, y) in new[] { (2, 1), (19, 17), (10, 10) })
				{
					screen.ClickCell(x, y);
					Assert.Equal(-1, xvud);
				}
				screen.Click(H, Cell / 2); // the board's right edge
				Assert.Equal(-1, xvud);
			}
		}

		[Fact]
		public void AShipReachesTheCellsOfTheWind()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				a[10, 10] = 111411;
				nowWind = 1;
				screen.ClickCell(10, 10);
				Assert.Equal(new HashSet<(int, int)> { (8, 10), (9, 10), (11, 10), (12, 10), (9, 9), (10, 9), (11, 9), (8, 8), (10, 8), (12, 8),
					(9, 11), (11, 11), (7, 7), (10, 7), (13, 7), (10, 6) }, Cells(ArrVozHod));
				// Clicks the selected ship again before the wind changes, so the next click
				// selects it anew under wind 2.
				screen.ClickCell(10, 10);
				nowWind = 2;
				screen.ClickCell(10, 10);
				Assert.Equal(new HashSet<(int, int)> { (8, 8), (9, 10), (9, 9), (10, 7), (10, 8), (10, 9), (10, 11), (11, 9), (11, 10), (11, 11),
					(12, 8), (12, 12), (12, 10), (13, 7), (13, 10), (14, 6) }, Cells(ArrVozHod));
			}
		}

		[Fact]
		public void AShipMovesAndFacesTheWayItWent()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				nowWind = 1;
				screen.ClickCell(4, 4);
				screen.ClickCell(5, 4);
				Assert.Equal(0, a[4, 4]);
				Assert.Equal(133303, a[5, 4]);
				AssertColor(Blue, Pixel(Cell * 4 + Cell / 2, Cell * 3 + Cell / 2));
			}
		}

		[Fact]
		public void AShipThatHasMovedCannotMoveAgain()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				nowWind = 1;
				screen.ClickCell(4, 4);
				screen.ClickCell(5, 4);
				// A third click on the moved ship selects nothing. An enemy is then put beside it
				// to show it still can't move to (5,3).
				screen.ClickCell(5, 4);
				Assert.Equal(-1, xvud);
				a[6, 4] = 211811;
				screen.ClickCell(5, 4);
				screen.ClickCell(5, 3);
				Assert.Equal(133303, a[5, 4]);
				Assert.Equal(0, a[5, 3]);
			}
		}

		[Fact]
		public void AShotTakesHealthAndGuns()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				a[5, 5] = 233813;
				screen.ClickCell(4, 4);
				screen.ClickCell(5, 5);
				// Clicking an enemy opens a separate step (whatdo 7), and picking a gun count
				// returns to the board (whatdo 6).
				Assert.Equal(7, whatdo);
				screen.ClickGuns(2);
				Assert.Equal(6, whatdo);
				Assert.Equal(231813, a[5, 5]);
				Assert.Equal(133411, a[4, 4]);
			}
		}

		[Fact]
		public void AShotOfAllItsHealthSinksAShip()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				a[5, 5] = 211811;
				screen.ClickCell(4, 4);
				screen.ClickCell(5, 5);
				screen.ClickGuns(1);
				Assert.Equal(0, a[5, 5]);
				Assert.Equal(133412, a[4, 4]);
			}
		}

		[Fact]
		public void ADestroyedMainBaseTurnsItsPiecesNeutralAndLosesItsTurns()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(3);
				a[2, 19] = 111411;
				screen.ClickCell(2, 19);
				screen.ClickCell(1, 20);
				screen.ClickGuns(1);
				// With three players the fourth slot is already 0, and player 3's slot drops to 0
				// once its piece at (1,20) is destroyed. The two end-turn clicks then go 1→2→1,
				// skipping player 3.
				Assert.Equal(new[] { 1, 1, 0, 0 }, players);
				Assert.Equal(0, a[1, 20]);
				Assert.Equal(new[] { 501011, 522212 }, new[] { a[1, 19], a[1, 16] });
				screen.ClickEndTurn();
				Assert.Equal(2, cheyhod);
				screen.ClickEndTurn();
				Assert.Equal(1, cheyhod);
			}
		}

		[Fact]
		public void EndOfTurnGivesTheNextPlayerTheMoveAndTheGunsBack()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				// Empties the ship's last digits so the end of the turn can be seen to restore
				// them.
				a[4, 4] = 133400;
				screen.ClickEndTurn();
				Assert.Equal(2, cheyhod);
				Assert.Equal(133413, a[4, 4]);
				Assert.InRange(nowWind, 1, 8);
			}
		}

		[Fact]
		public void BackFromTheBoardShowsTheSetup()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				screen.ClickBoardBack();
				Assert.Equal(2, whatdo);
				Assert.Equal(1, cheyhod);
			}
		}

		[Fact]
		public void TheLastPlayerLeftWins()
		{
			using (var screen = new Screen())
			{
				screen.NewGame(2);
				a[19, 19] = 111411;
				screen.ClickCell(19, 19);
				screen.ClickCell(20, 20);
				screen.ClickGuns(1);
				// Destroying the piece at (20,20) leaves one player, which sets whatdo 8. The
				// fourth menu row then leads to setup.
				Assert.Equal(8, whatdo);
				screen.ClickMenu(4);
				Assert.Equal(2, whatdo);
			}
		}

		[Fact]
		public void ResizeDrawsTheScreenAgain()
		{
			using (var screen = new Screen())
			{
				// Screen reset the colour, so after the resize the new bottom-right corner must
				// show the starting DarkKhaki background. Dispose restores 1800 by 800.
				GraphABC.GraphABC.SetWindowSize(1000, 600);
				AssertColor(Color.DarkKhaki, Pixel(990, 590));
			}
		}
	}
}
