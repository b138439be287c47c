// The host's console program: Host [--size WxH] [--data DIR] [FILE]
// Reads commands one a line from FILE or standard input (see Session and README.md).
using System;
using System.Globalization;
using System.IO;

namespace Host
{
	public static class Program
	{
		private const string XUsage = "usage: Host [--size WxH] [--data DIR] [FILE]\n" +
			"commands: menu | menu ID | tap X Y | double X Y | long X Y [X2 Y2] | doublelong X Y [X2 Y2] |\n" +
			"          drag X Y X2 Y2 | pinch X Y F | pick N | back | wait MS | shot FILE.png | pause | resume | quit";

		public static int Main(string[] args)
		{
			int width = 720, height = 1280;
			string data = null;
			string file = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--size" && i + 1 < args.Length)
				{
					string[] wh = args[++i].ToLowerInvariant().Split('x');
					if (wh.Length != 2) { Console.Error.WriteLine(XUsage); return 2; }
					width = int.Parse(wh[0], CultureInfo.InvariantCulture);
					height = int.Parse(wh[1], CultureInfo.InvariantCulture);
				}
				else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
				else if (args[i].StartsWith("--")) { Console.Error.WriteLine(XUsage); return 2; }
				else file = args[i];
			}
			Session session = new Session(Console.Out, width, height, data, null);
			session.Start();
			if (file != null)
			{
				using (TextReader reader = File.OpenText(file))
				{
					session.RunAll(reader);
				}
			}
			else session.RunAll(Console.In);
			if (!session.IsQuit) session.Run("quit");
			return 0;
		}
	}
}
