// Does Media Center's part in starting the add-in: HPZHost [category] [answer].
using System;
using System.Collections;
using System.Threading;
using IXVEVO.LG.AddIn;
using Microsoft.MediaCenter.AddIn;

/// <summary>
/// Builds the entry point from the command line and runs the add-in the way Media Center would, so
/// it can be started by hand without the host program.
/// </summary>
class Program
{
	static void Main(string[] args)
	{
		HPZAdIn addIn = new HPZAdIn();
		Hashtable entryPoint = new Hashtable();
		// The first argument picks the entry point's category, and "background" is used when it is
		// absent.
		entryPoint["category"] = args.Length > 0 ? args[0] : "background";
		addIn.Initialize(new Hashtable(), entryPoint);

		AddInHost host = new AddInHost();
		// The second argument is the button every host dialog returns; when it is absent, 2 (Yes)
		// is used.
		host.HostControl.Answer = args.Length > 1 ? int.Parse(args[1]) : 2;
		// Launch runs on its own thread so that Main can wait for Enter, then call Uninitialize
		// and abort that thread; an exception only prints a note.
		Thread launch = new Thread(delegate()
		{
			try
			{
				addIn.Launch(host);
			}
			catch (Exception e)
			{
				Console.WriteLine("Launch ended: " + e.GetType().Name + ": " + e.Message);
			}
		});
		launch.Start();

		Console.WriteLine("Press Enter to close.");
		Console.ReadLine();
		addIn.Uninitialize();
		launch.Abort();
	}
}
