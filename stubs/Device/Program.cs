// The device shell of the Android host stand-in: it launches MobileFax's launcher activity and
// reads the user's touches as typed lines, printing the screen once the UI is idle.
//   type <id> <text> | click <id> | select <id> <item or position> | item <position> | tab <tag>
//   dialog <button> | pick <path, number or uri> | cancel | back | wait <seconds> | launch | quit
// The server is MobileFax_Android.Global.ServerPath; --server <url> points it elsewhere.
using System;
using Android.Host;
using MobileFax_Android;

class Program
{
	static void Main(string[] args)
	{
		if (args.Length == 2 && args[0] == "--server")
			Global.ServerPath = args[1];
		Launch();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Trim().Split(' ', 3);
			var argument = line.Trim().Contains(' ') ? line.Trim().Split(' ', 2)[1] : "";
			if (words[0] == "quit")
				break;
			Console.WriteLine("> " + line.Trim());
			try
			{
				switch (words[0])
				{
					case "": continue;
					case "type": Device.Type(words[1], words.Length > 2 ? words[2] : ""); break;
					case "click": Device.Click(words[1]); break;
					case "select": Device.Select(words[1], words[2]); break;
					case "item": Device.Item(int.Parse(argument)); break;
					case "tab": Device.Tab(argument); break;
					case "dialog": Device.PressDialog(argument); break;
					case "pick": Device.Pick(argument); break;
					case "cancel": Device.Back(); break;
					case "back": Device.Back(); break;
					case "wait": System.Threading.Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument))); break;
					case "launch": Launch(); continue;
					default: Console.WriteLine("unknown: " + words[0]); continue;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("! " + e.Message);
			}
			Show();
		}
	}

	/// <summary>
	/// Prints the launcher as its OnCreate leaves it, then the screen once idle.
	/// </summary>
	static void Launch()
	{
		Device.Launch(typeof(MainActivity).Assembly);
		Console.Write(UiThread.Invoke(() => Device.Screen()));
		Show();
	}

	static void Show()
	{
		Device.WaitIdle(20);
		Console.Write(Device.Screen());
	}
}
