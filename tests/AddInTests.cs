/*
 * Runs the add-in through Initialize and then Launch on a thread of its own, against a host that
 * records each dialog and page and returns a set answer. The add-in and the test's own
 * CISMgrServClass read and write the same static properties, so the test can set the status and
 * drive list and read back what the add-in wrote. Drives are temporary folders bind-mounted at
 * /media/hpz-name. Because the watch runs on another thread, the results are polled with Until.
 * Dispose undoes each test's launch and mounts.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using HPZISMgr;
using IXVEVO.LG.AddIn;
using Microsoft.MediaCenter.AddIn;
using Xunit;

// Drives the add-in as Media Center does; drives are temporary folders bind-mounted under /media.
public class AddInTests : IDisposable
{
	private const string PicturePage = "{B868EA1B-DF4B-41e6-AFD4-5149CFC42F0C}\\{912D46DE-0747-4eb5-9D0C-CD8FB966427B}";
	/// <summary>
	/// Job 8 has the status cOMPLETE in odd letter case; FinishedUploadIsNoticedOnce expects this
	/// status to produce exactly one Uploadcomplete dialog.
	/// </summary>
	private const string CompleteStatus = "<Jobs><Job><JobID>7</JobID><Status>Uploading</Status></Job>"
		+ "<Job><JobID>8</JobID><Status>cOMPLETE</Status></Job></Jobs>";

	private HPZAdIn addIn = new HPZAdIn();
	private AddInHost host = new AddInHost();
	/// <summary>
	/// Its properties are shared with the add-in's connection, so a value set here is what the
	/// add-in sees.
	/// </summary>
	private CISMgrServClass server = new CISMgrServClass();
	private Hashtable mounts = new Hashtable();
	private Thread launch;

	public AddInTests()
	{
		// These values are static and outlive each test, so each test clears what earlier tests
		// left; answer 2 is Yes.
		server.Status = "";
		server.DrivesWithImages = "";
		server.CurrentDriveVolume = "";
		host.HostControl.Answer = 2;
	}

	public void Dispose()
	{
		// Uninitialize comes first, then the launch thread is aborted and joined, and only then is
		// each mount point unmounted before its folder is deleted.
		addIn.Uninitialize();
		if (launch != null)
		{
			launch.Abort();
			launch.Join();
		}
		foreach (DictionaryEntry mount in mounts)
		{
			Run("umount", (string)mount.Key);
			Directory.Delete((string)mount.Value, true);
		}
	}

	private static void Run(string program, string arguments)
	{
		Process process = Process.Start(program, arguments);
		process.WaitForExit();
		// A nonzero exit code fails the test, so a failed mount or umount shows up at once.
		Assert.Equal(0, process.ExitCode);
	}

	/// <summary>
	/// Polls every 100 ms and returns false once more than the given milliseconds have passed, so
	/// the default of 10000 allows about a hundred checks. Assert.False(Until(c, 2500)) therefore
	/// asserts that c stays false for 2.5 s.
	/// </summary>
	private static bool Until(Func<bool> condition, int milliseconds = 10000)
	{
		for (Stopwatch watch = Stopwatch.StartNew(); !condition(); Thread.Sleep(100))
		{
			if (watch.ElapsedMilliseconds > milliseconds)
				return false;
		}
		return true;
	}

	private string Mount(string name, params string[] files)
	{
		string drive = "/media/hpz-" + name;
		string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		foreach (string file in files)
			File.WriteAllText(Path.Combine(folder, file), "");
		Directory.CreateDirectory(drive);
		Run("mount", "--bind " + folder + " " + drive);
		// Maps the mount point to its folder so that Dispose can undo both.
		mounts[drive] = folder;
		return drive;
	}

	private void Launch(string category)
	{
		Hashtable entryPoint = new Hashtable();
		entryPoint["category"] = category;
		addIn.Initialize(new Hashtable(), entryPoint);
		launch = new Thread(delegate()
		{
			// An exception in Launch, including the abort from Dispose, ends the thread quietly.
			try { addIn.Launch(host); }
			catch (Exception) { }
		});
		launch.Start();
	}

	// Starts the watch with an empty drive listed and, once its first scan has dropped it, puts a
	// picture on that drive, so that the drive is new to the watch; returns the drive.
	private string WatchNewDrive()
	{
		string card = Mount("card");
		server.DrivesWithImages = card;
		Launch("background");
		// The list being emptied shows that the first scan has run and dropped the empty card.
		Assert.True(Until(() => server.DrivesWithImages == ""));
		// The file is written through the mount point, so the next scan finds pictures on a drive
		// the watch does not yet hold.
		File.WriteAllText(Path.Combine(card, "photo.jpg"), "");
		return card;
	}

	[Fact]
	public void BackgroundWatchOffersNewDriveWithPictures()
	{
		Mount("empty");
		string card = WatchNewDrive();

		Assert.True(Until(() => host.HostControl.Pages.Count == 1));
		Assert.Equal(new object[] { addIn.GetResourceString("DeviceDetected") }, host.HostControl.Dialogs.ToArray());
		Assert.Equal(card, server.CurrentDriveVolume);
		Assert.Equal(PicturePage, host.HostControl.Pages[0]);
		Assert.Equal(card, server.DrivesWithImages); // the empty drive is not listed
	}

	[Fact]
	public void BackgroundWatchDropsDriveThatLosesItsPictures()
	{
		string card = Mount("card", "photo.jpg");
		// DisconnectedDevices is never cleared, so the count taken before launch marks where this
		// test's entries begin.
		int disconnected = CISMgrServClass.DisconnectedDevices.Count;
		Launch("background");
		Assert.True(Until(() => server.DrivesWithImages == card));
		// After this file appears, the test expects the drive to be dropped from the list and its
		// index reported as disconnected, with no dialog shown.
		File.WriteAllText(Path.Combine(card, "autorun.inf"), "");

		Assert.True(Until(() => CISMgrServClass.DisconnectedDevices.Count > disconnected));
		Assert.Equal("", server.DrivesWithImages);
		Assert.Equal(addIn.DriveLetterIndex(card), CISMgrServClass.DisconnectedDevices[disconnected]);
		Assert.Empty(host.HostControl.Dialogs);
	}

	[Fact]
	public void FinishedUploadIsNoticedOnce()
	{
		server.Status = CompleteStatus;
		Launch("background");

		Assert.True(Until(() => host.HostControl.Dialogs.Count > 0));
		// Over 2.5 s no second dialog may appear for the same completed job.
		Assert.False(Until(() => host.HostControl.Dialogs.Count > 1, 2500));
		Assert.Equal(addIn.GetResourceString("Uploadcomplete"), host.HostControl.Dialogs[0]);
	}

	[Fact]
	public void OtherCategoryScansOnce()
	{
		string card = Mount("card", "photo.jpg");
		Launch("slideshow");

		// Join returning true means that, for this category, Launch returns on its own after one
		// scan.
		Assert.True(launch.Join(10000));
		Assert.Equal(card, server.DrivesWithImages);
		Assert.Empty(host.HostControl.Dialogs);
	}

	[Fact]
	public void ServerNoticesReachTheWatch()
	{
		// DrivePaths ties index 4 to "E:\\", so a picture is placed at that path for the connect
		// notice to find.
		Directory.CreateDirectory("E:\\");
		try
		{
			File.WriteAllText(Path.Combine("E:\\", "photo.jpg"), "");
			Launch("background");

			// The notice is sent again on every poll because the add-in's connection may not have
			// subscribed when an earlier notice went out.
			Assert.True(Until(() => { CISMgrServClass.DeviceConnected(4); return host.HostControl.Pages.Count == 1; }));
			Assert.Equal(new object[] { addIn.GetResourceString("DeviceDetected") }, host.HostControl.Dialogs.ToArray());
			Assert.Equal("E:\\", server.CurrentDriveVolume);

			CISMgrServClass.DeviceDisconnected(4);
			Assert.Equal("", server.DrivesWithImages);

			// Index 30 lies outside the range that BuildDrivePath accepts, so nothing is listed.
			CISMgrServClass.DeviceConnected(30);
			Assert.Equal("", server.DrivesWithImages);

			CISMgrServClass.CameraConnected("camera");
			// The camera notice shows its two strings, joined by a newline, as one dialog.
			Assert.Equal(new object[] { addIn.GetResourceString("DeviceDetected"),
				addIn.GetResourceString("CameraUSBSetting1") + "\n" + addIn.GetResourceString("CameraUSBSetting2") },
				host.HostControl.Dialogs.ToArray());
		}
		finally
		{
			Directory.Delete("E:\\", true);
		}
	}

	[Fact]
	public void UninitializeEndsTheServerProcess()
	{
		// A copy of sleep named hpzismgr lets the test check that Uninitialize ends a process of
		// that name within 10 s.
		string program = Path.Combine(Path.GetTempPath(), "hpzismgr");
		File.Copy("/bin/sleep", program, true);
		Run("chmod", "+x " + program);
		Process process = Process.Start(program, "60");

		addIn.Uninitialize();
		Assert.True(process.WaitForExit(10000));
	}

	[Fact]
	public void ResourceStringsAndLanguages()
	{
		// This id matches despite its letter case and trailing space; an unknown id comes back
		// with the prefix "Missing ID:".
		Assert.Equal("IXVEVO Image Zone", addIn.GetResourceString("ixvevo IMAGEzone "));
		Assert.Equal("Missing ID:No such ID", addIn.GetResourceString("No such ID"));

		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		try
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			Assert.Equal("default", addIn.GetLangAbbreviation());
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
			Assert.Equal("FR", addIn.GetLangAbbreviation());
			Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
			Assert.Equal("ZH_CN", addIn.GetLangAbbreviation());
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = culture;
		}
	}

	[Fact]
	public void DrivePaths()
	{
		// Index 4 gives E:\ and back again, while 26, -1 and an empty path give empty results.
		Assert.Equal("E:\\", addIn.BuildDrivePath(4));
		Assert.Equal(4, addIn.DriveLetterIndex("E:\\"));
		Assert.Equal("", addIn.BuildDrivePath(26));
		Assert.Equal("", addIn.BuildDrivePath(-1));
		Assert.Equal(-1, addIn.DriveLetterIndex(""));
	}

	[Fact]
	public void HiddenFormTakesDeviceMessageAndCloses()
	{
		StringWriter trace = new StringWriter();
		TextWriterTraceListener listener = new TextWriterTraceListener(trace);
		Trace.Listeners.Add(listener);
		HiddenForm form = null;
		uint id = 0;
		// The form is created, shown and driven on its own thread: it traces its message id, and
		// that id is parsed back out and sent to the protected WndProc by reflection. The thread
		// is made a background thread, so it cannot keep the process alive if it hangs.
		Thread shown = new Thread(delegate()
		{
			form = new HiddenForm();
			form.Show();
			id = uint.Parse(Regex.Match(trace.ToString(), "HPZ_DEVICE Message Value: (\\d+)").Groups[1].Value);
			object[] device = { Message.Create(form.Handle, (int)id, IntPtr.Zero, IntPtr.Zero) };
			typeof(HiddenForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, device);
			form.Close();
		});
		shown.IsBackground = true;
		shown.Start();
		try
		{
			Assert.True(shown.Join(10000));
		}
		finally
		{
			Trace.Listeners.Remove(listener);
		}

		Assert.True(form.IsDisposed);
		Assert.InRange(id, 0xC000u, 0xFFFFu);
		Assert.Contains("Device is connected", trace.ToString());
	}

	[Fact]
	public void ForegroundPromptSetsVolumeBeforeTheAnswer()
	{
		// In the foreground with answer 3 (No), the prompt is DeviceDetected2; the volume is
		// already set, but no page opens.
		host.ApplicationInfo.IsForegroundApplication = true;
		host.HostControl.Answer = 3;
		string card = WatchNewDrive();

		Assert.True(Until(() => host.HostControl.Dialogs.Count > 0));
		Assert.Equal(addIn.GetResourceString("DeviceDetected2"), host.HostControl.Dialogs[0]);
		Assert.Equal(card, server.CurrentDriveVolume);
		Assert.Empty(host.HostControl.Pages);
	}

	[Fact]
	public void FullScreenOutsideTheForegroundShowsNothing()
	{
		// Full screen outside the foreground shows neither the upload note nor the drive prompt,
		// yet the scan still lists the card.
		host.CurrentExperience.IsFullScreen = true;
		server.Status = CompleteStatus;
		string card = WatchNewDrive();

		Assert.True(Until(() => server.DrivesWithImages == card));
		Assert.False(Until(() => host.HostControl.Dialogs.Count > 0, 1500));
	}

	[Fact]
	public void MalformedStatusShowsNothingAndTheWatchGoesOn()
	{
		// The Jobs element is never closed; the drive prompt still follows, so this status neither
		// shows a dialog nor stops the watch.
		server.Status = "<Jobs><Job><JobID>9</JobID><Status>Complete</Status></Job>";
		WatchNewDrive();

		Assert.True(Until(() => host.HostControl.Pages.Count == 1));
		Assert.Equal(new object[] { addIn.GetResourceString("DeviceDetected") }, host.HostControl.Dialogs.ToArray());
	}
}
