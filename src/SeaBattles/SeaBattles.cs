/*
 * Runs a turn-based naval strategy game for two to four players on a 20 by 20 grid drawn with
 * GraphABC. MainLoop spins on the whatdo state number and binds the resize and mouse handlers for
 * the current screen. Each handler redraws its screen and moves whatdo on, which carries control
 * through the menus, game setup, play, the cannon-count prompt and the victory screen. All state
 * sits in static fields. The board array a holds one six-digit code per cell: MouseDownSetup fills
 * it, MouseDownGame and colBOUTpushlistener change it, and game with pushki draws it. A selection
 * is kept in xvud and yvud, while kudhod and kudattak fill ArrVozHod and Enemies for the next
 * click to check against.
 */
using System;
using GraphABC;

namespace SeaBattles
{
	public class Program
	{
		/// <summary>
		/// Board size in cells. Every board loop runs 1..M by 1..N. A cell is WindowHeight()/M
		/// pixels square, so the board takes a square of about the window's height at the left edge
		/// and the side panel uses the rest of the width.
		/// </summary>
		public const int M = 20;
		public const int N = 20;
		public static Picture Admiral;
		/// <summary>
		/// Overlay sprites: greenpole marks each cell kudhod offers as a move target and redpole
		/// marks each enemy kudattak finds. picpole is the board background that game reloads and
		/// draws.
		/// </summary>
		public static Picture greenpole;
		public static Picture picpole;
		public static Picture redpole;
		/// <summary>
		/// Each unit sprite is named after the code it draws: pic, then either the four digits of
		/// a[x, y] / 100 (the 1100 and 1010 patterns), or the three digits of a[x, y] / 1000
		/// followed by 1 for an odd direction or 2 for an even one.
		/// </summary>
		public static Picture pic1100;
		public static Picture pic1010;
		public static Picture pic1111;
		public static Picture pic1112;
		public static Picture pic1211;
		public static Picture pic1212;
		public static Picture pic1221;
		public static Picture pic1222;
		public static Picture pic1311;
		public static Picture pic1312;
		public static Picture pic1321;
		public static Picture pic1322;
		public static Picture pic1331;
		public static Picture pic1332;
		public static Picture pic2100;
		public static Picture pic2010;
		public static Picture pic2111;
		public static Picture pic2112;
		public static Picture pic2211;
		public static Picture pic2212;
		public static Picture pic2221;
		public static Picture pic2222;
		public static Picture pic2311;
		public static Picture pic2312;
		public static Picture pic2321;
		public static Picture pic2322;
		public static Picture pic2331;
		public static Picture pic2332;
		public static Picture pic3100;
		public static Picture pic3010;
		public static Picture pic3111;
		public static Picture pic3112;
		public static Picture pic3211;
		public static Picture pic3212;
		public static Picture pic3221;
		public static Picture pic3222;
		public static Picture pic3311;
		public static Picture pic3312;
		public static Picture pic3321;
		public static Picture pic3322;
		public static Picture pic3331;
		public static Picture pic3332;
		public static Picture pic4100;
		public static Picture pic4010;
		public static Picture pic4111;
		public static Picture pic4112;
		public static Picture pic4211;
		public static Picture pic4212;
		public static Picture pic4221;
		public static Picture pic4222;
		public static Picture pic4311;
		public static Picture pic4312;
		public static Picture pic4321;
		public static Picture pic4322;
		public static Picture pic4331;
		public static Picture pic4332;
		public static Picture pic5100;
		public static Picture pic5010;
		public static Picture pic5111;
		public static Picture pic5112;
		public static Picture pic5211;
		public static Picture pic5212;
		public static Picture pic5221;
		public static Picture pic5222;
		public static Picture pic5311;
		public static Picture pic5312;
		public static Picture pic5321;
		public static Picture pic5322;
		public static Picture pic5331;
		public static Picture pic5332;
		/// <summary>
		/// Text of klgamers as Setbefgame last showed it.
		/// </summary>
		public static string s;
		/// <summary>
		/// Number shown between the arrows on the settings screen; it is kept equal to
		/// currentcolor.
		/// </summary>
		public static int shownColor;
		/// <summary>
		/// Screen state read by MainLoop: 1 start menu, 2 player-count setup, 3 settings, 4 rules,
		/// 5 resize-only, 6 board, 7 cannon-count prompt, and any other value (8 is used) the
		/// victory screen.
		/// </summary>
		public static int whatdo;
		/// <summary>
		/// Player count, 2 to 4. It decides which corners get pieces, which sprite sets are loaded
		/// and drawn, and where the turn order wraps back to player 1.
		/// </summary>
		public static int klgamers;
		public static bool run;
		/// <summary>
		/// Cell chosen by the first click on the board, 1-based; -1 means no selection.
		/// MouseDownGame reads it on the second click.
		/// </summary>
		public static int xvud;
		public static int yvud;
		/// <summary>
		/// Wind, 1 to 8, numbered like turn_where_gone. It is rerolled with Random(8) + 1 at game
		/// start and at each turn end, and it selects the reach table in kudhod.
		/// </summary>
		public static int nowWind;
		/// <summary>
		/// Palette position 1..5. bgcolor is colors[currentcolor - 1] in MouseDownSettings.
		/// </summary>
		public static int currentcolor;
		/// <summary>
		/// Player whose turn it is, 1 to 4. It is compared directly with a cell's owner digit (a /
		/// 100000) and indexes players as cheyhod - 1.
		/// </summary>
		public static byte cheyhod;
		/// <summary>
		/// Direction code of the last move: 1 up (y falling), 2 up-right, 3 right, 4 down-right, 5
		/// down, 6 down-left, 7 left, 8 up-left. Odd values are the four straight directions.
		/// </summary>
		public static int turn_where_gone;
		/// <summary>
		/// Scratch counter. game and MouseDownGame reuse it for the live-player count and for an
		/// "enemy found" flag.
		/// </summary>
		public static int test;
		/// <summary>
		/// Number of cannons the player picks in the prompt, 0 when none is picked. varpush is the
		/// attacker's remaining cannon digit, and it caps which choices the prompt offers and
		/// accepts.
		/// </summary>
		public static int strelpush;
		public static int varpush;
		/// <summary>
		/// Target cell (enx, eny) and attacker cell (atenx, ateny). They are saved when the prompt
		/// opens so colBOUTpushlistener can resolve the shot on a later click.
		/// </summary>
		public static int enx;
		public static int eny;
		public static int atenx;
		public static int ateny;
		public static int endOfgame;
		/// <summary>
		/// Copy of klgamers taken when Играть starts a game; the victory screen shows it.
		/// </summary>
		public static int klgamersStart;
		public static System.Drawing.Color bgcolor;
		public static System.Drawing.Color txtcolor;
		/// <summary>
		/// Sized M + 1 by N + 1 so indices run 1..20; row and column 0 are never used. A cell is 0
		/// when empty, otherwise six digits: owner (1-4, 5 neutral), type, health, direction, move
		/// flag, cannons. For example, 122412 is owner 1, type 2, health 2, direction 4, may move,
		/// 2 cannons.
		/// </summary>
		public static int[,] a = new int[M + 1, N + 1];
        /// <summary>
        /// Move targets from kudhod as (x, y) in columns 0 and 1. MouseDownGame searches the first
        /// 16 rows for the clicked cell.
        /// </summary>
        public static int[,] ArrVozHod = new int[45, 3];
        /// <summary>
        /// Adjacent enemy cells from kudattak as (x, y) in columns 0 and 1. Only the first 8 rows
        /// are cleared and searched, which matches the 8 neighbours.
        /// </summary>
        public static int[,] Enemies = new int[45, 6];
		/// <summary>
		/// Alive flag per player, index cheyhod - 1: 1 in play, 0 eliminated or not seated. game
		/// declares a winner when exactly one entry is nonzero.
		/// </summary>
		public static int[] players = new int[4];
		/// <summary>
		/// Wind-direction icons, indexed nowWind - 1.
		/// </summary>
		public static Picture[] wind = new Picture[8];
		/// <summary>
		/// Guard that lets InitUnits run its setup calls only once.
		/// </summary>
		public static bool unitsInitialized;

		/// <summary>
		/// Entry point. It runs the runtime setup, resets the menu fields and then blocks in
		/// MainLoop. The two calls after MainLoop run only once run has gone false and the loop has
		/// returned.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			InitUnits();
			InitFields();
			MainLoop();
			GraphABC_implementation______.GraphABC_implementation______.ef();
			PABCSystem_implementation______.PABCSystem_implementation______.dz();
		}

		/// <summary>
		/// Draws sprite pic on board cell (i, j) facing direction k. Directions come in pairs
		/// (1,2), (3,4), (5,6), (7,8) that share a rotation of 0, 90, 180 and 270 degrees. The
		/// caller's odd/even sprite choice tells the straight member of each pair from the diagonal
		/// one.
		/// </summary>
		public static void turnpic(int i, int j, int k, Picture pic)
		{
			int height = GraphABC.GraphABC.WindowHeight();
			int cell = height / M;
			// Directions 1 and 2 need no rotation, so the sprite is drawn straight at the cell's
			// pixel corner. The +2 on the size slightly overlaps the grid lines.
			if (k == 1 || k == 2)
			{
				pic.Draw(cell * (i - 1), cell * (j - 1), cell + 2, cell + 2);
				return;
			}
			double angle;
			int px;
			int py;
			// For rotated cases the coordinate frame is turned and its origin moved to (height,
			// 0), the board's top-right corner. px and py are therefore given in that rotated
			// frame so that the sprite still lands on cell (i, j).
			if (k == 3 || k == 4)
			{
				angle = 90;
				px = cell * (j - 1);
				py = cell * (M - i);
			}
			else if (k == 5 || k == 6)
			{
				angle = 180;
				px = cell * (M - i);
				py = cell * -j;
			}
			else if (k == 7 || k == 8)
			{
				angle = 270;
				px = cell * -j;
				py = cell * (-M + i - 1);
			}
			else
				return;
			GraphABC.GraphABC.Coordinate().Angle = angle;
			GraphABC.GraphABC.Coordinate().Origin = new System.Drawing.Point(height, 0);
			pic.Draw(px, py, cell + 2, cell + 2);
			// The angle and origin must be put back, or every later GraphABC drawing call would
			// inherit this rotated frame.
			GraphABC.GraphABC.Coordinate().Angle = 0;
			GraphABC.GraphABC.Coordinate().Origin = new System.Drawing.Point(0, 0);
		}

		/// <summary>
		/// Finds and highlights the empty cells the unit at (xvud, yvud) may move to under the
		/// current wind, and writes them into ArrVozHod. Only the destination cell is tested for
		/// emptiness; cells along the way are not examined.
		/// </summary>
		public static void kudhod(int xvud, int yvud)
		{
			int cell = GraphABC.GraphABC.WindowHeight() / M;
			// Clears the 16 rows that MouseDownGame searches, so targets from an earlier selection
			// are not matched again.
			for (int b = 1; b <= 16; b++)
			{
				ArrVozHod[b - 1, 0] = 0;
				ArrVozHod[b - 1, 1] = 0;
			}
			int e = 1;
			// Scans offsets up to 4 cells in each axis. The next checks keep only the eight
			// straight and diagonal rays, drop targets outside the board, drop occupied cells and
			// drop the unit's own cell.
			for (int b = -4; b <= 4; b++)
			{
				for (int c = -4; c <= 4; c++)
				{
					if (xvud + b <= 0 || xvud + b > M || yvud + c <= 0 || yvud + c > N)
						continue;
					if (!(b == c || b == -c || b == 0 || c == 0))
						continue;
					if (a[xvud + b, yvud + c] != 0)
						continue;
					if (b == 0 && c == 0)
						continue;
					bool reachable;
					// Each wind case is a reach table over (b, c), with c < 0 meaning up. Under
					// wind 1, after the ray filter, the ship reaches 4 cells straight up, 3
					// up-diagonally, 2 sideways, 1 down-diagonally and none straight down. Cases
					// 3, 5 and 7 give the same shape turned to face right, down and left, and the
					// even cases favour the diagonals.
					switch (nowWind)
					{
						case 1:
							reachable = (c == 0 && b <= 2 && b >= -2) || (c == -1 && b <= 3 && b >= -3) || (c == -2 && b <= 3 && b >= -3)
								|| (c == 1 && b != 0) || (c == -3 && b <= 4 && b >= -4) || (c == -4 && b < 4 && b > -4);
							break;
						case 2:
							reachable = (b == -2 && c == -2) || (b == -1 && c <= 0 && c >= -1) || (b == 0 && c <= 1 && c >= -3)
								|| (b == 1 && c <= 1 && c >= -1) || (b == 2 && (c == -2 || c == 2 || c == 0))
								|| (b == 3 && (c == -3 || c == 0)) || (b == 4 && c == -4);
							break;
						case 3:
							reachable = (b == 0 && c <= 2 && c >= -2) || (b == -1 && (c == -1 || c == 1)) || (b == 1 && c <= 1 && c >= -1)
								|| (b == 2 && (c == 2 || c == 0 || c == -2)) || (b == 3 && (c == 3 || c == 0 || c == -3))
								|| (b == 4 && c == 0);
							break;
						case 4:
							reachable = (b == -2 && c == 2) || (b == -1 && c <= 1 && c >= 0) || (b == 0 && c <= 3 && c >= -1)
								|| (b == 1 && c <= 1 && c >= -1) || (b == 2 && (c == -2 || c == 2 || c == 0))
								|| (b == 3 && (c == 3 || c == 0)) || (b == 4 && c == 4);
							break;
						case 5:
							reachable = (c == 0 && b <= 2 && b >= -2) || (c == -1 && (b == -1 || b == 1)) || (c == 1 && b <= 1 && b >= -1)
								|| (c == 2 && (b == 2 || b == 0 || b == -2)) || (c == 3 && (b == 3 || b == 0 || b == -3))
								|| (c == 4 && b == 0);
							break;
						case 6:
							reachable = (b == 2 && c == 2) || (b == 1 && c <= 1 && c >= 0) || (b == 0 && c <= 3 && c >= -1)
								|| (b == -1 && c <= 1 && c >= -1) || (b == -2 && (c == 2 || c == -2 || c == 0))
								|| (b == -3 && (c == 3 || c == 0)) || (b == -4 && c == 4);
							break;
						case 7:
							reachable = (b == 0 && c <= 2 && c >= -2) || (b == -1 && c <= 3 && c >= -3) || (b == -2 && c <= 3 && c >= -3)
								|| (b == 1 && c != 0) || (b == -3 && c <= 4 && c >= -4) || (b == -4 && c < 4 && c > -4);
							break;
						case 8:
							reachable = (b == 2 && c == -2) || (b == 1 && c <= 0 && c >= -1) || (b == 0 && c <= 1 && c >= -3)
								|| (b == -1 && c <= 1 && c >= -1) || (b == -2 && (c == -2 || c == 2 || c == 0))
								|| (b == -3 && (c == -3 || c == 0)) || (b == -4 && c == -4);
							break;
						default:
							reachable = false;
							break;
					}
					// Each reachable cell is painted green and appended to ArrVozHod. e counts the
					// targets written so far.
					if (reachable)
					{
						greenpole.Draw(cell * (xvud + b - 1), cell * (yvud + c - 1), cell + 1, cell + 1);
						ArrVozHod[e - 1, 0] = xvud + b;
						ArrVozHod[e - 1, 1] = yvud + c;
						e++;
					}
				}
			}
		}

		/// <summary>
		/// Highlights and records in Enemies each occupied cell among the eight neighbours of
		/// (xvud, yvud) whose owner digit differs from the unit's own.
		/// </summary>
		public static void kudattak(int xvud, int yvud)
		{
			int cell = GraphABC.GraphABC.WindowHeight() / M;
			int e = 1;
			for (int b = 1; b <= 8; b++)
			{
				Enemies[b - 1, 0] = 0;
				Enemies[b - 1, 1] = 0;
			}
			for (int b = -1; b <= 1; b++)
			{
				for (int c = -1; c <= 1; c++)
				{
					if (xvud + b <= 0 || xvud + b > M || yvud + c <= 0 || yvud + c > N)
						continue;
					if (!(b == c || b == -c || b == 0 || c == 0))
						continue;
					// The owner is the digit at 100000. Neutral units (owner 5) differ from every
					// player, so anyone can target them. The centre cell fails the comparison
					// because it matches its own owner.
					if (a[xvud + b, yvud + c] / 100000 != a[xvud, yvud] / 100000 && a[xvud + b, yvud + c] != 0)
					{
						redpole.Draw(cell * (xvud + b - 1), cell * (yvud + c - 1), cell + 1, cell + 1);
						Enemies[e - 1, 0] = xvud + b;
						Enemies[e - 1, 1] = yvud + c;
						e++;
					}
				}
			}
		}

		/// <summary>
		/// Draws every unit on the board. Stationary units are matched on a / 100 and drawn
		/// unrotated. Ships are matched on owner, type and health (a / 1000) and go through turnpic
		/// with their direction digit.
		/// </summary>
		public static void pushki()
		{
			// The wind icons are reloaded from disk on every redraw, in addition to the load in
			// MouseDownSetup.
			for (int b = 1; b <= 8; b++)
			{
				wind[b - 1] = new Picture("wind" + b + ".png");
			}
			int cell = GraphABC.GraphABC.WindowHeight() / M;
			for (int b = 1; b <= M; b++)
			{
				for (int c = 1; c <= N; c++)
				{
					int v = a[b, c];
					// dir is the direction digit. odd picks the straight-facing sprite (directions
					// 1, 3, 5, 7) over the diagonal one.
					int dir = v / 100 % 10;
					bool odd = dir % 2 == 1;
					// a / 100 == 1010 or 1100 matches the two stationary codes for owner 1: type
					// and health 01 or 10 with direction 0. The 1100 code is the unit whose loss
					// eliminates its owner in colBOUTpushlistener.
					if (v / 100 == 1010) pic1010.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
					if (v / 100 == 1100) pic1100.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
					// a / 1000 gives owner, type and health. For example, 133 is an owner-1 type-3
					// unit at full health 3, and 131 is the same unit with 1 health left after
					// hits.
					if (v / 1000 == 133) turnpic(b, c, dir, odd ? pic1331 : pic1332);
					if (v / 1000 == 132) turnpic(b, c, dir, odd ? pic1321 : pic1322);
					if (v / 1000 == 131) turnpic(b, c, dir, odd ? pic1311 : pic1312);
					if (v / 1000 == 111) turnpic(b, c, dir, odd ? pic1111 : pic1112);
					if (v / 1000 == 122) turnpic(b, c, dir, odd ? pic1221 : pic1222);
					if (v / 1000 == 121) turnpic(b, c, dir, odd ? pic1211 : pic1212);
					if (v / 100 == 2010) pic2010.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
					if (v / 100 == 2100) pic2100.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
					if (v / 1000 == 233) turnpic(b, c, dir, odd ? pic2331 : pic2332);
					if (v / 1000 == 232) turnpic(b, c, dir, odd ? pic2321 : pic2322);
					if (v / 1000 == 231) turnpic(b, c, dir, odd ? pic2311 : pic2312);
					if (v / 1000 == 211) turnpic(b, c, dir, odd ? pic2111 : pic2112);
					if (v / 1000 == 222) turnpic(b, c, dir, odd ? pic2221 : pic2222);
					if (v / 1000 == 221) turnpic(b, c, dir, odd ? pic2211 : pic2212);
					// Owner 3 and neutral (5) sprites are loaded only when klgamers > 2, and owner
					// 4 sprites only when klgamers > 3, so these guards keep unloaded fields from
					// being drawn.
					if (klgamers > 2)
					{
						if (v / 100 == 3010) pic3010.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
						if (v / 100 == 3100) pic3100.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
						if (v / 1000 == 333) turnpic(b, c, dir, odd ? pic3331 : pic3332);
						if (v / 1000 == 332) turnpic(b, c, dir, odd ? pic3321 : pic3322);
						if (v / 1000 == 331) turnpic(b, c, dir, odd ? pic3311 : pic3312);
						if (v / 1000 == 311) turnpic(b, c, dir, odd ? pic3111 : pic3112);
						if (v / 1000 == 322) turnpic(b, c, dir, odd ? pic3221 : pic3222);
						if (v / 1000 == 321) turnpic(b, c, dir, odd ? pic3211 : pic3212);
						if (v / 100 == 5010) pic5010.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
						if (v / 1000 == 533) turnpic(b, c, dir, odd ? pic5331 : pic5332);
						if (v / 1000 == 532) turnpic(b, c, dir, odd ? pic5321 : pic5322);
						if (v / 1000 == 531) turnpic(b, c, dir, odd ? pic5311 : pic5312);
						if (v / 1000 == 511) turnpic(b, c, dir, odd ? pic5111 : pic5112);
						if (v / 1000 == 522) turnpic(b, c, dir, odd ? pic5221 : pic5222);
						if (v / 1000 == 521) turnpic(b, c, dir, odd ? pic5211 : pic5212);
					}
					if (klgamers > 3)
					{
						if (v / 100 == 4010) pic4010.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
						if (v / 100 == 4100) pic4100.Draw(cell * (b - 1), cell * (c - 1), cell + 2, cell + 2);
						if (v / 1000 == 433) turnpic(b, c, dir, odd ? pic4331 : pic4332);
						if (v / 1000 == 432) turnpic(b, c, dir, odd ? pic4321 : pic4322);
						if (v / 1000 == 431) turnpic(b, c, dir, odd ? pic4311 : pic4312);
						if (v / 1000 == 411) turnpic(b, c, dir, odd ? pic4111 : pic4112);
						if (v / 1000 == 422) turnpic(b, c, dir, odd ? pic4221 : pic4222);
						if (v / 1000 == 421) turnpic(b, c, dir, odd ? pic4211 : pic4212);
					}
				}
			}
		}

		/// <summary>
		/// Draws the start menu: four centred items spaced 15% of the window height apart, plus the
		/// admiral picture. MouseDownStart hit-tests the same positions, so a layout change here
		/// must be made there too.
		/// </summary>
		public static void startscreen()
		{
			GraphABC.GraphABC.ClearWindow(bgcolor);
			GraphABC.GraphABC.Brush().Color = bgcolor;
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			// Font size follows the window height, so the menu scales on resize (MainLoop binds
			// this method to OnResize).
			GraphABC.GraphABC.SetFontSize(height * 10 / 100);
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Играть") / 2, height * 15 / 100 - 10, "Играть");
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Настройки") / 2, height * 15 / 100 * 2 - 10, "Настройки");
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Правила") / 2, height * 15 / 100 * 3 - 10, "Правила");
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Выход") / 2, height * 15 / 100 * 4 - 10, "Выход");
			Admiral = new Picture("Адмирал.png");
			// The picture size is derived from the mean of the window's width and height, so it
			// scales with the window.
			Admiral.Draw(-25, height / 10 * 6, 10 + (height + width) / 2 * 696 / 2000, height / 10 * 3 + (height + width) / 2 * 450 / 6000);
		}

		/// <summary>
		/// Draws the rules text and a Назад item. The body font follows the window width so that
		/// the long lines fit.
		/// </summary>
		public static void MainMenuRules()
		{
			GraphABC.GraphABC.ClearWindow(bgcolor);
			GraphABC.GraphABC.Brush().Color = bgcolor;
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			GraphABC.GraphABC.SetFontSize(height * 10 / 100);
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Правила") / 2, height / 100 * 2, "Правила");
			GraphABC.GraphABC.SetFontSize(width * 2 / 150);
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Игроки по очереди делают ход, который состоит из следующих действий:") / 2, height * 20 / 100, "Игроки по очереди делают ход, который состоит из следующих действий:");
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("1)Определить направление ветра.") / 2, height * 28 / 100, "1)Определить направление ветра.");
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("2)Осуществить передвижение или ведение стрельбы своими кораблями") / 2, height * 36 / 100, "2)Осуществить передвижение или ведение стрельбы своими кораблями");
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("3)Нажать \"закончить\"") / 2, height * 44 / 100, "3)Нажать \"закончить\"");
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Задача каждого игрока заключается в том, чтобы уничтожить главную базу противника и не допустить разрешения своей") / 2, height * 52 / 100, "Задача каждого игрока заключается в том, чтобы уничтожить главную базу противника и не допустить разрешения своей");
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Если главная база игрока уничтожается, его корабли становятся нейтральными, а укрепления вольными городами") / 2, height * 60 / 100, "Если главная база игрока уничтожается, его корабли становятся нейтральными, а укрепления вольными городами");
			GraphABC.GraphABC.SetFontSize(height * 10 / 150);
			GraphABC.GraphABC.TextOut(width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2, height * 20 / 100 * 4 - 10, "Назад");
		}

		/// <summary>
		/// Goes back to the start menu when the click falls inside the Назад box drawn by
		/// MainMenuRules. Like the other hit tests, the right edge stops 10 pixels short of the
		/// text's width.
		/// </summary>
		public static void MouseDownRules(int x, int y, int mousebutton)
		{
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			if (y >= height * 20 / 100 * 4 - 10 && y <= height * 20 / 100 * 4 - 10 + GraphABC.GraphABC.TextHeight("Назад")
				&& x >= width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2
				&& x <= width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2 - 10 + GraphABC.GraphABC.TextWidth("Назад"))
			{
				whatdo = 1;
				startscreen();
			}
		}

		/// <summary>
		/// Draws the background-colour picker. The number between the arrows is shownColor.
		/// </summary>
		public static void MainMenuSettings()
		{
			GraphABC.GraphABC.ClearWindow(bgcolor);
			GraphABC.GraphABC.Brush().Color = bgcolor;
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			GraphABC.GraphABC.SetFontSize(height * 10 / 100);
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Цвет заднего фона") / 2, height * 15 / 100 * 2 - 10, "Цвет заднего фона");
			GraphABC.GraphABC.SetFontSize(height * 10 / 100 - GraphABC.GraphABC.TextHeight("Цвет заднего фона") / 5);
			// The x position is measured on the template "<  2  >" so the label stays put as the
			// digit changes. MouseDownSettings uses the same template for its arrow zones.
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("<  2  >") / 2, height * 15 / 100 * 3 - 10, "<  " + shownColor + "  >");
			GraphABC.GraphABC.SetFontSize(height * 10 / 100 + 3);
			GraphABC.GraphABC.TextOut(width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2, height * 20 / 100 * 4 - 10, "Назад");
		}

		/// <summary>
		/// Handles the settings screen. Назад returns to the menu, and the left and right halves of
		/// the "&lt;  n  &gt;" label step currentcolor through 1..5 with wraparound, then redraw.
		/// </summary>
		public static void MouseDownSettings(int x, int y, int mousebutton)
		{
			System.Drawing.Color[] colors =
			{
				System.Drawing.Color.Pink,
				System.Drawing.Color.White,
				System.Drawing.Color.Gray,
				System.Drawing.Color.Purple,
				System.Drawing.Color.DarkKhaki
			};
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			if (y >= height * 20 / 100 * 4 - 10 && y <= height * 20 / 100 * 4 - 10 + GraphABC.GraphABC.TextHeight("Назад")
				&& x >= width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2
				&& x <= width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2 - 10 + GraphABC.GraphABC.TextWidth("Назад"))
			{
				whatdo = 1;
				startscreen();
			}
			// Left arrow zone: from the label's left edge to just left of centre, and one text
			// line tall.
			if (x >= width / 2 - GraphABC.GraphABC.TextWidth(" <  2  > ") / 2 && x <= width / 2 - GraphABC.GraphABC.TextWidth(" 2") / 2
				&& y >= height * 15 / 100 * 3 - 10 && y <= height * 15 / 100 * 3 - 10 + GraphABC.GraphABC.TextHeight(" 2"))
			{
				// Steps back with wraparound, for example 1 becomes 5.
				if (currentcolor > 1)
					currentcolor--;
				else
					currentcolor = 5;
				// txtcolor takes the next palette entry after bgcolor, wrapping 5 to colors[0].
				// For example, currentcolor 5 gives DarkKhaki background with Pink text.
				if (currentcolor != 5)
					txtcolor = colors[currentcolor];
				else
					txtcolor = colors[0];
				bgcolor = colors[currentcolor - 1];
				shownColor = currentcolor;
				MainMenuSettings();
			}
			// Right arrow zone, the mirror of the left one. It steps forward and wraps 5 to 1.
			if (x <= width / 2 + GraphABC.GraphABC.TextWidth(" <  2  > ") / 2 && x >= width / 2 + GraphABC.GraphABC.TextWidth(" 2") / 2
				&& y >= height * 15 / 100 * 3 - 10 && y <= height * 15 / 100 * 3 - 10 + GraphABC.GraphABC.TextHeight(" 2"))
			{
				if (currentcolor < 5)
					currentcolor++;
				else
					currentcolor = 1;
				if (currentcolor != 5)
					txtcolor = colors[currentcolor];
				else
					txtcolor = colors[0];
				bgcolor = colors[currentcolor - 1];
				shownColor = currentcolor;
				MainMenuSettings();
			}
		}

		/// <summary>
		/// Draws the player-count screen with "&lt;  n  &gt;" arrows, Назад and Играть.
		/// MouseDownSetup hit-tests these positions.
		/// </summary>
		public static void Setbefgame()
		{
			GraphABC.GraphABC.ClearWindow(bgcolor);
			GraphABC.GraphABC.Brush().Color = bgcolor;
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			GraphABC.GraphABC.SetFontSize(height * 10 / 100);
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Количество игроков") / 2, height * 15 / 100 * 2 - 10, "Количество игроков");
			GraphABC.GraphABC.SetFontSize(height * 10 / 100 - GraphABC.GraphABC.TextHeight("Количество игроков") / 5);
			s = klgamers.ToString();
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("<  2  >") / 2, height * 15 / 100 * 3 - 10, "<  " + s + "  >");
			GraphABC.GraphABC.SetFontSize(height * 10 / 100 + 3);
			GraphABC.GraphABC.TextOut(width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2, height * 20 / 100 * 4 - 10, "Назад");
			GraphABC.GraphABC.TextOut(width / 6 * 5 - GraphABC.GraphABC.TextWidth("Играть") / 2, height * 20 / 100 * 4 - 10, "Играть");
		}

		/// <summary>
		/// Shows the victory screen. The font colour and name come from the last nonzero entry in
		/// players; game calls this method only when exactly one remains. whatdo is set to 8 so
		/// MainLoop binds winproc and winproclisten.
		/// </summary>
		public static void winproc()
		{
			string winner = "";
			string count = "";
			test = 1;
			whatdo = 8;
			if (players[0] == 1)
			{
				GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Blue);
				winner = "синий";
			}
			if (players[1] == 1)
			{
				GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Red);
				winner = "красный";
			}
			if (players[2] == 1)
			{
				GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Green);
				winner = "зелёный";
			}
			if (players[3] == 1)
			{
				GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Yellow);
				winner = "жёлтый";
			}
			// Shows klgamersStart, the count the game began with, rather than the live klgamers.
			count = klgamersStart.ToString();
			GraphABC.GraphABC.ClearWindow(bgcolor);
			GraphABC.GraphABC.Brush().Color = bgcolor;
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			GraphABC.GraphABC.SetFontSize(height * 10 / 100);
			winner = "Выиграл " + winner + " игрок";
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth(winner) / 2, height * 15 / 100 * 2 - 10, winner);
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("Количество игроков " + count) / 2, height * 15 / 100 * 3 - 10, "Количество игроков " + count);
			GraphABC.GraphABC.TextOut(width / 2 - GraphABC.GraphABC.TextWidth("В меню") / 2, height * 15 / 100 * 4 - 10, "В меню");
			// Resets the font colour so other screens are not drawn in the winner's colour.
			GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Black);
		}

		/// <summary>
		/// Redraws the whole play screen: board image, grid, buttons, the current player's name,
		/// all units and the wind icon. It then ends the game if only one player is left. It is
		/// called after every game action and bound to OnResize in state 6.
		/// </summary>
		public static void game()
		{
			GraphABC.GraphABC.ClearWindow(bgcolor);
			GraphABC.GraphABC.Brush().Color = bgcolor;
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			GraphABC.GraphABC.SetFontSize(height * 6 / 100);
			picpole = new Picture("pole.jpg");
			picpole.Draw(0, 0, height, height);
			// M + 1 horizontal and N + 1 vertical lines. Integer division c * height / M spreads
			// any rounding over the cells.
			for (int c = 0; c <= M; c++)
				GraphABC.GraphABC.Line(0, c * height / M, height, c * height / M);
			for (int f = 0; f <= N; f++)
				GraphABC.GraphABC.Line(f * height / N, 0, f * height / N, height);
			GraphABC.GraphABC.TextOut(width / 10 * 9 - GraphABC.GraphABC.TextWidth("Назад") / 2, height * 22 / 100 * 4 - 10, "Назад");
			GraphABC.GraphABC.TextOut(width / 10 * 9 - GraphABC.GraphABC.TextWidth("Закончить") / 2 - 10, height * 18 / 100 * 4 - 10, "Закончить");
			// Player numbers map to colours as 1 blue, 2 red, 3 green, 4 yellow, the same as in
			// winproc.
			if (cheyhod == 1)
			{
				GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Blue);
				GraphABC.GraphABC.TextOut(width / 10 * 9 - GraphABC.GraphABC.TextWidth("Синий") / 2 - 10, height * 1 / 100 * 4 - 10, "Синий");
			}
			if (cheyhod == 2)
			{
				GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Red);
				GraphABC.GraphABC.TextOut(width / 10 * 9 - GraphABC.GraphABC.TextWidth("Красный") / 2 - 10, height * 1 / 100 * 4 - 10, "Красный");
			}
			if (cheyhod == 4)
			{
				GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Yellow);
				GraphABC.GraphABC.TextOut(width / 10 * 9 - GraphABC.GraphABC.TextWidth("Жёлтый") / 2 - 10, height * 1 / 100 * 4 - 10, "Жёлтый");
			}
			if (cheyhod == 3)
			{
				GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Green);
				GraphABC.GraphABC.TextOut(width / 10 * 9 - GraphABC.GraphABC.TextWidth("Зелёный") / 2 - 10, height * 1 / 100 * 4 - 10, "Зелёный");
			}
			GraphABC.GraphABC.SetFontColor(System.Drawing.Color.Black);
			pushki();
			wind[nowWind - 1].Draw(height + 20, height / 20, height / 5, height / 5);
			// Counts the live players. When one is left the victory screen replaces the board.
			test = 0;
			for (int b = 1; b <= 4; b++)
			{
				if (players[b - 1] != 0)
					test++;
			}
			if (test == 1)
			{
				winproc();
				whatdo = 8;
			}
		}

		/// <summary>
		/// Start-menu click handler. Each item's box is its text's width and height at the row
		/// where startscreen drew it.
		/// </summary>
		public static void MouseDownStart(int x, int y, int mousebutton)
		{
			// The handler stays bound until MainLoop's next pass rebinds it, so this check keeps a
			// click from acting on the menu after another screen has taken over.
			if (whatdo != 1)
				return;
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			if (y >= height * 15 / 100 - 10 && y <= height * 15 / 100 - 10 + GraphABC.GraphABC.TextHeight("Играть")
				&& x >= width / 2 - GraphABC.GraphABC.TextWidth("Играть") / 2
				&& x <= width / 2 - GraphABC.GraphABC.TextWidth("Играть") / 2 - 10 + GraphABC.GraphABC.TextWidth("Играть"))
			{
				whatdo = 2;
				GraphABC.GraphABC.ClearWindow(bgcolor);
				Setbefgame();
			}
			if (y >= height * 15 / 100 * 2 - 10 && y <= height * 15 / 100 * 2 - 10 + GraphABC.GraphABC.TextHeight("Настройки")
				&& x >= width / 2 - GraphABC.GraphABC.TextWidth("Настройки") / 2
				&& x <= width / 2 - GraphABC.GraphABC.TextWidth("Настройки") / 2 - 10 + GraphABC.GraphABC.TextWidth("Настройки"))
			{
				whatdo = 3;
				GraphABC.GraphABC.ClearWindow(bgcolor);
				MainMenuSettings();
			}
			if (y >= height * 15 / 100 * 3 - 10 && y <= height * 15 / 100 * 3 - 10 + GraphABC.GraphABC.TextHeight("Правила")
				&& x >= width / 2 - GraphABC.GraphABC.TextWidth("Правила") / 2
				&& x <= width / 2 - GraphABC.GraphABC.TextWidth("Правила") / 2 - 10 + GraphABC.GraphABC.TextWidth("Правила"))
			{
				whatdo = 4;
				GraphABC.GraphABC.ClearWindow(bgcolor);
				MainMenuRules();
			}
			if (y >= height * 15 / 100 * 4 - 10 && y <= height * 15 / 100 * 4 - 10 + GraphABC.GraphABC.TextHeight("Выход")
				&& x >= width / 2 - GraphABC.GraphABC.TextWidth("Выход") / 2
				&& x <= width / 2 - GraphABC.GraphABC.TextWidth("Выход") / 2 - 10 + GraphABC.GraphABC.TextWidth("Выход"))
			{
				// Clearing run lets MainLoop exit, after which Main finishes.
				run = false;
				GraphABC.GraphABC.CloseWindow();
			}
		}

		/// <summary>
		/// Setup-screen click handler: Назад to the menu, Играть to build and start a new game, and
		/// the arrows to cycle klgamers through 2..4.
		/// </summary>
		public static void MouseDownSetup(int x, int y, int mousebutton)
		{
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			if (y >= height * 20 / 100 * 4 - 10 && y <= height * 20 / 100 * 4 - 10 + GraphABC.GraphABC.TextHeight("Назад")
				&& x >= width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2
				&& x <= width / 6 - GraphABC.GraphABC.TextWidth("Назад") / 2 - 10 + GraphABC.GraphABC.TextWidth("Назад"))
			{
				whatdo = 1;
				startscreen();
			}
			// Starts a game. It clears the board, places each seated player's starting group in
			// its own corner, marks those players alive, loads the needed sprites, rolls the wind
			// and draws the board.
			if (y >= height * 20 / 100 * 4 - 10 && y <= height * 20 / 100 * 4 - 10 + GraphABC.GraphABC.TextHeight("Играть")
				&& x >= width / 6 * 5 - GraphABC.GraphABC.TextWidth("Играть") / 2
				&& x <= width / 6 * 5 + GraphABC.GraphABC.TextWidth("Играть") / 2)
			{
				whatdo = 6;
				klgamersStart = klgamers;
				// Clears the whole board first so nothing from a previous game survives.
				for (int b = 1; b <= M; b++)
					for (int c = 1; c <= N; c++)
						a[b, c] = 0;
				// Player 1 takes the top-left corner: one 1100-pattern unit, five 1010-pattern
				// units and ships facing direction 4 (down-right, toward the centre). Each ship's
				// cannon digit equals its type digit, for example 133413.
				a[1, 1] = 110010;
				a[2, 1] = 101011;
				a[2, 2] = 101011;
				a[1, 2] = 101011;
				a[1, 3] = 101011;
				a[3, 1] = 101011;
				a[2, 4] = 111411;
				a[1, 5] = 122412;
				a[3, 3] = 111411;
				a[4, 2] = 122412;
				a[4, 4] = 133413;
				a[3, 5] = 111411;
				a[2, 6] = 133413;
				// Player 2 takes the bottom-right corner, with ships facing direction 8 (up-left).
				a[20, 20] = 210010;
				a[20, 19] = 201011;
				a[20, 18] = 201011;
				a[19, 19] = 201011;
				a[19, 20] = 201011;
				a[18, 20] = 201011;
				a[20, 16] = 222812;
				a[19, 17] = 211811;
				a[19, 15] = 233813;
				a[18, 18] = 211811;
				a[18, 16] = 211811;
				a[17, 19] = 222812;
				a[17, 17] = 233813;
				// The two extra seats start eliminated and are re-enabled below only when klgamers
				// reaches them.
				players[2] = 0;
				players[3] = 0;
				players[0] = 1;
				players[1] = 1;
				// Player 3 takes the bottom-left corner, with ships facing direction 2 (up-right).
				if (klgamers > 2)
				{
					a[1, 20] = 310010;
					a[1, 19] = 301011;
					a[1, 18] = 301011;
					a[2, 20] = 301011;
					a[2, 19] = 301011;
					a[3, 20] = 301011;
					a[1, 16] = 322212;
					a[2, 15] = 333213;
					a[2, 17] = 311211;
					a[3, 16] = 311211;
					a[3, 18] = 311211;
					a[4, 17] = 333213;
					a[4, 19] = 322212;
					players[2] = 1;
				}
				// Player 4 takes the top-right corner, with ships facing direction 6 (down-left).
				if (klgamers > 3)
				{
					a[20, 1] = 410010;
					a[19, 1] = 401011;
					a[18, 1] = 401011;
					a[19, 2] = 401011;
					a[20, 3] = 401011;
					a[20, 2] = 401011;
					a[17, 2] = 422612;
					a[17, 4] = 433613;
					a[18, 3] = 411611;
					a[18, 5] = 411611;
					a[19, 4] = 411611;
					a[20, 5] = 422612;
					a[19, 6] = 433612;
					players[3] = 1;
				}
				greenpole = new Picture("greenpole.png");
				redpole = new Picture("redpole.png");
				pic1100 = new Picture("Эмбсин.jpg");
				pic1010 = new Picture("1010.png");
				pic1111 = new Picture("1111.png");
				pic1211 = new Picture("1211.png");
				pic1221 = new Picture("1221.png");
				pic1311 = new Picture("1311.png");
				pic1321 = new Picture("1321.png");
				pic1331 = new Picture("1331.png");
				pic1112 = new Picture("1112.png");
				pic1212 = new Picture("1212.png");
				pic1222 = new Picture("1222.png");
				pic1312 = new Picture("1312.png");
				pic1322 = new Picture("1322.png");
				pic1332 = new Picture("1332.png");
				pic2100 = new Picture("Эмбкрас.jpg");
				pic2010 = new Picture("2010.png");
				pic2111 = new Picture("2111.png");
				pic2211 = new Picture("2211.png");
				pic2221 = new Picture("2221.png");
				pic2311 = new Picture("2311.png");
				pic2321 = new Picture("2321.png");
				pic2331 = new Picture("2331.png");
				pic2112 = new Picture("2112.png");
				pic2212 = new Picture("2212.png");
				pic2222 = new Picture("2222.png");
				pic2312 = new Picture("2312.png");
				pic2322 = new Picture("2322.png");
				pic2332 = new Picture("2332.png");
				// The neutral (5) sprite set is loaded together with player 3's set, matching the
				// klgamers > 2 guard in pushki.
				if (klgamers > 2)
				{
					pic3100 = new Picture("Эмбзел.jpg");
					pic3010 = new Picture("3010.png");
					pic3111 = new Picture("3111.png");
					pic3211 = new Picture("3211.png");
					pic3221 = new Picture("3221.png");
					pic3311 = new Picture("3311.png");
					pic3321 = new Picture("3321.png");
					pic3331 = new Picture("3331.png");
					pic3112 = new Picture("3112.png");
					pic3212 = new Picture("3212.png");
					pic3222 = new Picture("3222.png");
					pic3312 = new Picture("3312.png");
					pic3322 = new Picture("3322.png");
					pic3332 = new Picture("3332.png");
					pic5010 = new Picture("5010.png");
					pic5111 = new Picture("5111.png");
					pic5211 = new Picture("5211.png");
					pic5221 = new Picture("5221.png");
					pic5311 = new Picture("5311.png");
					pic5321 = new Picture("5321.png");
					pic5331 = new Picture("5331.png");
					pic5112 = new Picture("5112.png");
					pic5212 = new Picture("5212.png");
					pic5222 = new Picture("5222.png");
					pic5312 = new Picture("5312.png");
					pic5322 = new Picture("5322.png");
					pic5332 = new Picture("5332.png");
				}
				if (klgamers > 3)
				{
					pic4100 = new Picture("Эмбжёл.jpg");
					pic4010 = new Picture("4010.png");
					pic4111 = new Picture("4111.png");
					pic4211 = new Picture("4211.png");
					pic4221 = new Picture("4221.png");
					pic4311 = new Picture("4311.png");
					pic4321 = new Picture("4321.png");
					pic4331 = new Picture("4331.png");
					pic4112 = new Picture("4112.png");
					pic4212 = new Picture("4212.png");
					pic4222 = new Picture("4222.png");
					pic4312 = new Picture("4312.png");
					pic4322 = new Picture("4322.png");
					pic4332 = new Picture("4332.png");
				}
				for (int b = 1; b <= 8; b++)
				{
					wind[b - 1] = new Picture("wind" + b + ".png");
				}
				// Random(8) gives 0..7, so the wind is 1..8.
				nowWind = PABCSystem.PABCSystem.Random(8) + 1;
				game();
			}
			// Left arrow, same zone as in MouseDownSettings. It steps klgamers down and wraps 2 to
			// 4.
			if (x >= width / 2 - GraphABC.GraphABC.TextWidth(" <  2  > ") / 2 && x <= width / 2 - GraphABC.GraphABC.TextWidth(" 2") / 2
				&& y >= height * 15 / 100 * 3 - 10 && y <= height * 15 / 100 * 3 - 10 + GraphABC.GraphABC.TextHeight(" 2"))
			{
				if (klgamers > 2)
					klgamers--;
				else
					klgamers = 4;
				Setbefgame();
			}
			// Right arrow. It steps klgamers up and wraps 4 to 2.
			if (x <= width / 2 + GraphABC.GraphABC.TextWidth(" <  2  > ") / 2 && x >= width / 2 + GraphABC.GraphABC.TextWidth(" 2") / 2
				&& y >= height * 15 / 100 * 3 - 10 && y <= height * 15 / 100 * 3 - 10 + GraphABC.GraphABC.TextHeight(" 2"))
			{
				if (klgamers < 4)
					klgamers++;
				else
					klgamers = 2;
				Setbefgame();
			}
		}

		/// <summary>
		/// Draws the cannon-count prompt over the board. It offers 1 and, when varpush allows, 2
		/// and 3, and presets strelpush to 1. colBOUTpushlistener hit-tests the same positions.
		/// </summary>
		public static void colBOUTpushek()
		{
			GraphABC.GraphABC.SetBrushColor(System.Drawing.Color.Yellow);
			strelpush = 1;
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			GraphABC.GraphABC.SetFontSize(height * 5 / 100);
			// Two runs of 53 spaces drawn with the yellow brush paint the prompt's backdrop over
			// the board.
			GraphABC.GraphABC.TextOut(width * 10 / 59, height * 22 / 51, new string(' ', 53));
			GraphABC.GraphABC.TextOut(width * 10 / 59, height * 25 / 51, new string(' ', 53));
			GraphABC.GraphABC.TextOut(width * 10 / 59, height * 20 / 51, "Количество стреляющих пушек");
			// step is the gap between choices, equal to the distance from the prompt's left edge
			// to the "1".
			int step = width * 5 / 18 - width * 10 / 59;
			GraphABC.GraphABC.TextOut(width * 5 / 18, height * 25 / 51, "1");
			if (varpush >= 2)
				GraphABC.GraphABC.TextOut(width * 5 / 18 + step, height * 25 / 51, "2");
			if (varpush >= 3)
				GraphABC.GraphABC.TextOut(width * 5 / 18 + 2 * step, height * 25 / 51, "3");
			// Puts the brush back to the background colour for later drawing.
			GraphABC.GraphABC.SetBrushColor(bgcolor);
		}

		/// <summary>
		/// Board-screen click handler. It covers Назад, Закончить (end turn), and the two-click
		/// select-then-act protocol on the board cells.
		/// </summary>
		public static void MouseDownGame(int x, int y, int mousebutton)
		{
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			if (y >= height * 22 / 100 * 4 - 10 && y <= height * 22 / 100 * 4 - 10 + GraphABC.GraphABC.TextHeight("Назад")
				&& x >= width / 10 * 9 - GraphABC.GraphABC.TextWidth("Назад") / 2
				&& x <= width / 10 * 9 + GraphABC.GraphABC.TextWidth("Назад") / 2)
			{
				Setbefgame();
				whatdo = 2;
				// MainLoop sets cheyhod back to 1 on each pass while whatdo is 2, so this value
				// does not carry into the next game.
				cheyhod = 2;
			}
			// Ends the turn. It advances cheyhod to the next live player, rolls a new wind and
			// refreshes every unit for the new turn.
			if (y >= height * 18 / 100 * 4 - 10 && y <= height * 18 / 100 * 4 + GraphABC.GraphABC.TextHeight("Закончить") - 10
				&& x >= width / 10 * 9 - GraphABC.GraphABC.TextWidth("Закончить") / 2 - 10
				&& x <= width / 10 * 9 + GraphABC.GraphABC.TextWidth("Закончить") / 2)
			{
				// Skips eliminated seats and wraps past klgamers. For example, with 4 players,
				// players = {1,0,1,0} and cheyhod 3: 3 becomes 4 (seat empty) and then 5, which is
				// over 4, so it wraps to 1, which is alive. The cheyhod <= 4 test stops the index
				// from reaching 4.
				cheyhod++;
				while (cheyhod <= 4 && players[cheyhod - 1] == 0)
					cheyhod++;
				if (cheyhod > klgamers)
					cheyhod = 1;
				while (cheyhod <= 4 && players[cheyhod - 1] == 0)
					cheyhod++;
				nowWind = PABCSystem.PABCSystem.Random(8) + 1;
				// Each occupied cell gets its move flag set to 1. Every cell except the 1100
				// pattern also gets its cannon digit reset to its type digit. For example, 122411
				// becomes 122411 and then 122412, while 110010 keeps its last digit.
				for (int b = 1; b <= M; b++)
				{
					for (int c = 1; c <= N; c++)
					{
						if (a[b, c] > 0)
							a[b, c] = a[b, c] / 100 * 100 + 10 + a[b, c] % 10;
						if (a[b, c] / 100 % 1000 != 100 && a[b, c] > 0)
							a[b, c] = a[b, c] / 10 * 10 + a[b, c] / 10000 % 10;
					}
				}
				game();
			}
			// Only clicks inside the square board area reach the selection logic. A click
			// elsewhere drops any selection.
			if (x < height / M * M && y < height / M * N)
			{
				int cell = height / M;
				// A selection exists, so this click is the action. It moves when the cell is in
				// ArrVozHod, otherwise it fires when the cell is in Enemies. Either way the
				// selection is then cleared.
				if (xvud > -1)
				{
					// a / 10 % 100 / 10 is the direction digit. It is nonzero only for ships, so
					// stationary units never act; for example, 111411 gives 4.
					if (a[xvud, yvud] / 10 % 100 / 10 > 0)
					{
						int cx = x / cell + 1;
						int cy = y / cell + 1;
						int e = 0;
						for (int b = 1; b <= 16; b++)
						{
							if (ArrVozHod[b - 1, 0] == cx && ArrVozHod[b - 1, 1] == cy)
								e = 1;
						}
						if (e == 1)
						{
							// Moving also needs the current player's unit with its move flag still
							// set, so each ship moves at most once per turn.
							if (a[xvud, yvud] / 100000 == cheyhod && a[xvud, yvud] / 10 % 10 == 1)
							{
								// The new facing is the sign pattern of the step. For example, a
								// target right of and above the ship (cx > xvud, cy < yvud) gives
								// 2.
								turn_where_gone = 0;
								if (cx > xvud && cy < yvud) turn_where_gone = 2;
								if (cx > xvud && cy == yvud) turn_where_gone = 3;
								if (cx > xvud && cy > yvud) turn_where_gone = 4;
								if (cx == xvud && cy < yvud) turn_where_gone = 1;
								if (cx == xvud && cy > yvud) turn_where_gone = 5;
								if (cx < xvud && cy < yvud) turn_where_gone = 8;
								if (cx < xvud && cy == yvud) turn_where_gone = 7;
								if (cx < xvud && cy > yvud) turn_where_gone = 6;
								// Keeps owner, type and health, writes the new direction and keeps
								// the cannons. The move flag becomes 0 in the process. For
								// example, 111411 moved up-right becomes 111201.
								a[cx, cy] = a[xvud, yvud] / 1000 * 1000 + turn_where_gone * 100 + a[xvud, yvud] % 10;
								a[xvud, yvud] = 0;
							}
						}
						else
						{
							for (int b = 1; b <= 8; b++)
							{
								if (Enemies[b - 1, 0] == cx && Enemies[b - 1, 1] == cy)
									e = 1;
							}
							if (e == 1)
							{
								// A shot needs at least one cannon left. The attack is then handed
								// to the prompt (state 7), with both cells saved for
								// colBOUTpushlistener.
								varpush = a[xvud, yvud] % 10;
								if (varpush > 0)
								{
									enx = cx;
									eny = cy;
									atenx = xvud;
									ateny = yvud;
									strelpush = 0;
									whatdo = 7;
								}
							}
						}
					}
					// Redraws to remove the highlights and clears the selection, so a second click
					// never starts a new selection.
					game();
					xvud = -1;
				}
				else
				{
					// First click: the clicked cell is recorded and then checked below.
					xvud = x / cell + 1;
					yvud = y / cell + 1;
				}
			}
			else
				xvud = -1;
			// A selection stands only for a ship of the current player. Highlights are then drawn
			// for attack targets (if it has cannons) and move targets (if it may still move). A
			// ship that can do neither is deselected.
			if (xvud > -1)
			{
				if (a[xvud, yvud] / 10 % 100 / 10 > 0 && a[xvud, yvud] / 100000 == cheyhod)
				{
					test = 0;
					if (a[xvud, yvud] % 10 > 0)
					{
						kudattak(xvud, yvud);
						for (int b = 1; b <= 8; b++)
						{
							if (Enemies[b - 1, 0] != 0 && Enemies[b - 1, 1] != 0)
								test = 1;
						}
					}
					if (a[xvud, yvud] / 10 % 10 == 1)
						kudhod(xvud, yvud);
					else if (test == 0)
						xvud = -1;
				}
				else
					xvud = -1;
			}
			// The prompt is drawn after game() has redrawn the board, so it stays on top.
			if (whatdo == 7)
				colBOUTpushek();
		}

		/// <summary>
		/// Victory-screen click handler. В меню goes to the player-count setup, not the start menu.
		/// </summary>
		public static void winproclisten(int x, int y, int mousebutton)
		{
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			if (y >= height * 15 / 100 * 4 - 10 && y <= height * 15 / 100 * 4 - 10 + GraphABC.GraphABC.TextHeight("В меню")
				&& x >= width / 2 - GraphABC.GraphABC.TextWidth("В меню") / 2
				&& x <= width / 2 - GraphABC.GraphABC.TextWidth("В меню") / 2 - 10 + GraphABC.GraphABC.TextWidth("В меню"))
			{
				whatdo = 2;
				Setbefgame();
			}
		}

		/// <summary>
		/// Reads the cannon-count choice and resolves the shot. A click outside the offered numbers
		/// only sets strelpush to 0, and the prompt stays open.
		/// </summary>
		public static void colBOUTpushlistener(int x, int y, int mousebutton)
		{
			int height = GraphABC.GraphABC.WindowHeight();
			int width = GraphABC.GraphABC.WindowWidth();
			int step = width * 5 / 18 - width * 10 / 59;
			// The choices share a row from 25/51 to 30/51 of the window height. Each choice's zone
			// is widened by width/200 on both sides.
			bool inRow = y >= height * 25 / 51 && y <= height * 30 / 51;
			if (inRow && x >= width * 5 / 18 - width / 200 && x <= width * 5 / 18 + GraphABC.GraphABC.TextWidth("1") + width / 200)
				strelpush = 1;
			else if (inRow && varpush > 1 && x >= width * 5 / 18 + step - width / 200
				&& x <= GraphABC.GraphABC.TextHeight("2") + width * 5 / 18 + step + width / 200)
				strelpush = 2;
			else if (inRow && varpush > 2 && x >= width * 5 / 18 + 2 * step - width / 200
				&& x <= GraphABC.GraphABC.TextHeight("3") + width * 5 / 18 + 2 * step + width / 200)
				strelpush = 3;
			else
				strelpush = 0;
			if (strelpush > 0)
			{
				// Health is the digit at 1000, and the target is destroyed when the chosen shots
				// reach it. The 1100-pattern unit has health 0, so a single shot destroys it.
				if (a[enx, eny] / 1000 % 10 - strelpush <= 0)
				{
					// Losing that unit eliminates its owner. The player's flag is cleared and
					// every unit they own is handed to owner 5.
					if (a[enx, eny] / 100 % 1000 == 100)
					{
						int owner = a[enx, eny] / 100000;
						players[owner - 1] = 0;
						for (int b = 1; b <= M; b++)
						{
							for (int c = 1; c <= N; c++)
							{
								// Replaces the owner digit with 5 and keeps the rest. For example,
								// 111411 becomes 511411.
								if (a[b, c] / 100000 == owner)
									a[b, c] = 500000 + a[b, c] % 100000;
							}
						}
					}
					// The attacker spends the cannons it used. strelpush never exceeds varpush, so
					// the digit stays at 0 or more.
					a[atenx, ateny] = a[atenx, ateny] / 10 * 10 + a[atenx, ateny] % 10 - strelpush;
					a[enx, eny] = 0;
				}
				else
				{
					// Lowers the target's health digit only. For example, 133413 hit by 2 becomes
					// 131413, and the attacker 122412 becomes 122410.
					a[enx, eny] = a[enx, eny] / 10000 * 10000 + (a[enx, eny] / 1000 % 10 - strelpush) * 1000 + a[enx, eny] % 1000;
					a[atenx, ateny] = a[atenx, ateny] / 10 * 10 + a[atenx, ateny] % 10 - strelpush;
				}
				// Returns to the board. game() also detects a victory caused by the elimination
				// above.
				whatdo = 6;
				game();
			}
		}

		/// <summary>
		/// Drives the program. After setting defaults it loops without pause while run is true,
		/// rebinding OnResize and OnMouseDown to match whatdo on each pass. The handlers only
		/// change whatdo and redraw; the matching handlers are bound on the next pass.
		/// </summary>
		public static void MainLoop()
		{
			PABCSystem.PABCSystem.Randomize();
			for (int i = 1; i <= M; i++)
				for (int j = 1; j <= N; j++)
					a[i, j] = 0;
			run = true;
			GraphABC.GraphABC.Window().Title = "Sea Battles";
			txtcolor = System.Drawing.Color.SaddleBrown;
			bgcolor = System.Drawing.Color.DarkKhaki;
			whatdo = 1;
			xvud = -1;
			yvud = -1;
			klgamers = 2;
			// Layout everywhere is derived from this window size at draw time, so screens also
			// adapt when the window is resized.
			GraphABC.GraphABC.SetWindowSize(1800, 800);
			startscreen();
			while (run)
			{
				if (whatdo == 1)
				{
					GraphABC.GraphABC.OnResize = startscreen;
					GraphABC.GraphABC.OnMouseDown = MouseDownStart;
				}
				else if (whatdo == 2)
				{
					// Reset on every pass in setup, so each new game starts with player 1 whatever
					// cheyhod was before.
					cheyhod = 1;
					GraphABC.GraphABC.OnResize = Setbefgame;
					GraphABC.GraphABC.OnMouseDown = MouseDownSetup;
				}
				else if (whatdo == 3)
				{
					GraphABC.GraphABC.OnResize = MainMenuSettings;
					GraphABC.GraphABC.OnMouseDown = MouseDownSettings;
				}
				else if (whatdo == 4)
				{
					GraphABC.GraphABC.OnResize = MainMenuRules;
					GraphABC.GraphABC.OnMouseDown = MouseDownRules;
				}
				else if (whatdo == 5)
				{
					// State 5 rebinds only OnResize, so whatever mouse handler was bound before
					// stays in effect.
					GraphABC.GraphABC.OnResize = startscreen;
				}
				else if (whatdo == 6)
				{
					GraphABC.GraphABC.OnResize = game;
					GraphABC.GraphABC.OnMouseDown = MouseDownGame;
				}
				else if (whatdo == 7)
				{
					GraphABC.GraphABC.OnResize = colBOUTpushek;
					GraphABC.GraphABC.OnMouseDown = colBOUTpushlistener;
				}
				else
				{
					// Any other state, 8 in practice, is the victory screen.
					GraphABC.GraphABC.OnResize = winproc;
					GraphABC.GraphABC.OnMouseDown = winproclisten;
				}
			}
		}

		/// <summary>
		/// Sets the locale config and calls the runtime classes' setup methods in a fixed order,
		/// once, guarded by unitsInitialized.
		/// </summary>
		public static void InitUnits()
		{
			if (!unitsInitialized)
			{
				unitsInitialized = true;
				PABCSystem.PABCSystem.IsConsoleApplication = false;
				PABCSystem.PABCSystem.__CONFIG__.Add("locale", "ru");
				PABCSystem.PABCSystem.__CONFIG__.Add("full_locale", "ru-RU");
				PABCSystem_implementation______.PABCSystem_implementation______.dy();
				PABCExtensions_implementation______.PABCExtensions_implementation______.ea();
				__RedirectIOMode_implementation______.__RedirectIOMode_implementation______.eb();
				GraphABCHelper_implementation______.GraphABCHelper_implementation______.ec();
				GraphABC_implementation______.GraphABC_implementation______.ee();
			}
		}

		/// <summary>
		/// Sets the starting values the menus read. Colour index 5 matches the DarkKhaki background
		/// that MainLoop sets, and cheyhod starts at player 1.
		/// </summary>
		public static void InitFields()
		{
			s = "";
			shownColor = 5;
			currentcolor = 5;
			cheyhod = 1;
		}
	}
}
