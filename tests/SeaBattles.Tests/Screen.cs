using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SeaBattles;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeaBattles.Tests
{
	// Runs Program.MainLoop on a thread of its own, as Main does after InitUnits and InitFields,
	// and clicks through the handler that the loop hands to GraphABC.OnMouseDown.
	public sealed class Screen : IDisposable
	{
		readonly Thread loop;

		public Screen()
		{
			Program.currentcolor = 0; // as in a new process: the tests share Program's static fields
			Program.InitUnits();
			Program.InitFields();
			GraphABC.GraphABC.OnMouseDown = null;
			// A background thread cannot keep the test process alive if the loop never stops.
			loop = new Thread(Program.MainLoop) { IsBackground = true };
			loop.Start();
			Settle();
		}

		public static int W => GraphABC.GraphABC.WindowWidth();
		public static int H => GraphABC.GraphABC.WindowHeight();
		/// <summary>
		/// The board is a square of side H, cut into M cells.
		/// </summary>
		public static int Cell => H / Program.M;
		public static int TextWidth(string s) => GraphABC.GraphABC.TextWidth(s);

		// Waits until the loop has handed on the handler for the current whatdo: twice, because a pass
		// of the loop that began before the last click may still hand on the handler it read then.
		static void Settle()
		{
			for (int pass = 0; pass < 2; pass++)
			{
				GraphABC.GraphABC.OnMouseDown = null;
				while (Volatile.Read(ref GraphABC.GraphABC.OnMouseDown) == null)
					Thread.Sleep(1);
			}
		}

		public void Click(int x, int y)
		{
			// This calls the handler on the test thread, not through the window.
			GraphABC.GraphABC.OnMouseDown(x, y, 1);
			Settle();
		}

		/// <summary>
		/// Cells are counted from 1, and the click lands in the cell's centre.
		/// </summary>
		public void ClickCell(int i, int j) => Click(Cell * (i - 1) + Cell / 2, Cell * (j - 1) + Cell / 2);

		// The words of the start screen (row 1..4) and of the setup and settings screens.
		public void ClickMenu(int row) => Click(W / 2, H * 15 / 100 * row - 5);
		/// <summary>
		/// These hit the arrows at either end of the counter text, 2 px inside.
		/// </summary>
		public void ClickLeft() => Click(W / 2 - TextWidth(" <  2  > ") / 2 + 2, H * 15 / 100 * 3 - 8);
		public void ClickRight() => Click(W / 2 + TextWidth(" <  2  > ") / 2 - 2, H * 15 / 100 * 3 - 8);
		public void ClickBack() => Click(W / 6, H * 20 / 100 * 4 - 5);
		public void ClickPlay() => Click(W / 6 * 5, H * 20 / 100 * 4 - 5);
		public void ClickBoardBack() => Click(W / 10 * 9, H * 22 / 100 * 4 - 5);
		public void ClickEndTurn() => Click(W / 10 * 9, H * 18 / 100 * 4 - 5);
		public void ClickGuns(int n) => Click(W * 5 / 18 + (n - 1) * (W * 5 / 18 - W * 10 / 59), H * 25 / 51 + 5);

		// Start screen, Играть, players, Играть: a new game of that many players.
		public void NewGame(int players)
		{
			ClickMenu(1);
			// Setup starts at 2 players.
			for (int k = 2; k < players; k++)
				ClickRight();
			ClickPlay();
		}

		public static Color Pixel(int x, int y)
		{
			Form form = Application.OpenForms[0];
			using (var bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
			{
				// The form is drawn on its own UI thread.
				form.Invoke((Action)(() => form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size))));
				return bitmap.GetPixel(x, y);
			}
		}

		public void Dispose()
		{
			// This stops MainLoop so the next Screen starts alone. The default size is restored
			// because the window outlives the test.
			Program.run = false;
			loop.Join();
			GraphABC.GraphABC.SetWindowSize(1800, 800);
		}
	}
}
