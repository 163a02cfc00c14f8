// Stand-in for PascalABC.NET's runtime: the PABCSystem unit and the unit start and end calls
// that a compiled PascalABC.NET program makes. Only the members that SeaBattles calls.
using System.Collections.Generic;

namespace PABCSystem
{
	public class PABCSystem
	{
		public static bool IsConsoleApplication;
		public static Dictionary<string, string> __CONFIG__ = new Dictionary<string, string>();
		static System.Random random = new System.Random();

		public static int Random(int maxValue)
		{
			return random.Next(maxValue);
		}

		public static void Randomize()
		{
			random = new System.Random();
		}
	}
}

namespace PABCSystem_implementation______
{
	public class PABCSystem_implementation______
	{
		/// <summary>
		/// These unit start and end calls are empty here, unlike PascalABC.NET's, which set its
		/// runtime up and down.
		/// </summary>
		public static void dy() { }
		public static void dz() { }
	}
}

namespace PABCExtensions_implementation______
{
	public class PABCExtensions_implementation______
	{
		public static void ea() { }
	}
}

namespace __RedirectIOMode_implementation______
{
	public class __RedirectIOMode_implementation______
	{
		public static void eb() { }
	}
}

namespace GraphABCHelper_implementation______
{
	public class GraphABCHelper_implementation______
	{
		public static void ec() { }
	}
}

namespace GraphABC_implementation______
{
	public class GraphABC_implementation______
	{
		public static void ee()
		{
			GraphABC.GraphABC.Open();
		}

		public static void ef()
		{
			GraphABC.GraphABC.WaitClosed();
		}
	}
}
