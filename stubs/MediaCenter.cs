// Stand-in for Media Center's add-in host (Microsoft.MediaCenter.AddIn), a host program that is not
// rebuilt here: just the members the add-in calls. The dialog answer is the public Answer, and what the
// host is asked to show is printed and kept in Dialogs and Pages.
using System;
using System.Collections;

namespace Microsoft.MediaCenter.AddIn
{
	public interface IAddInModule
	{
		void Initialize(IDictionary appInfo, IDictionary entryPointInfo);
		void Uninitialize();
	}

	public interface IAddInEntryPoint
	{
		void Launch(AddInHost host);
	}

	public class AddInHost
	{
		public HostControl HostControl { get; } = new HostControl();
		public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();
		public MediaExperience CurrentExperience { get; } = new MediaExperience();
	}

	public class ApplicationInfo
	{
		public bool IsForegroundApplication { get; set; }
	}

	public class MediaExperience
	{
		public bool IsFullScreen { get; set; }
	}

	public class HostControl
	{
		/// <summary>The button the viewer presses: 2 is Yes, 3 No.</summary>
		public int Answer;
		public ArrayList Dialogs = ArrayList.Synchronized(new ArrayList());
		public ArrayList Pages = ArrayList.Synchronized(new ArrayList());

		public int Dialog(string text, string caption, int buttons, int timeout, bool modal)
		{
			Console.WriteLine(caption + ": " + text);
			Dialogs.Add(text);
			return Answer;
		}

		public void NavigateToPage(Guid appId, object journalEntry)
		{
			Console.WriteLine("NavigateToPage " + appId + " " + journalEntry);
			Pages.Add(journalEntry);
		}
	}
}
