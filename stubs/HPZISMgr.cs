// Stand-in for the ISMgr server hpzismgr, a COM server that cannot be had here. Like that one server
// process it keeps one state for all its clients; each new CISMgrServClass is one client's connection.
// The device side, which Windows drives in the real server, is the static DeviceConnected,
// DeviceDisconnected and CameraConnected.
using System.Collections;

namespace HPZISMgr
{
	public delegate void ISMgrEventHandler(object arg);

	public class CISMgrServClass
	{
		private static ArrayList connections = ArrayList.Synchronized(new ArrayList());
		private static string status = "";
		private static string currentDriveVolume;
		private static string drivesWithImages;
		private static string cameraPaths;

		public static ArrayList DisconnectedDevices = ArrayList.Synchronized(new ArrayList());

		public event ISMgrEventHandler OnDeviceConnected;
		public event ISMgrEventHandler OnDeviceDisconnected;
		public event ISMgrEventHandler OnCameraConnected;

		public CISMgrServClass()
		{
			connections.Add(this);
		}

		/// <summary>The XML status of the upload jobs, set by the uploading side.</summary>
		public string Status { get { return status; } set { status = value; } }
		public string CurrentDriveVolume { get { return currentDriveVolume; } set { currentDriveVolume = value; } }
		public string DrivesWithImages { get { return drivesWithImages; } set { drivesWithImages = value; } }
		public string CameraPaths { get { return cameraPaths; } set { cameraPaths = value; } }

		public void UpdateDisconnectDevice(int driveIndex)
		{
			DisconnectedDevices.Add(driveIndex);
		}

		public void Disconnect()
		{
			connections.Remove(this);
		}

		public static void DeviceConnected(int driveIndex)
		{
			foreach (CISMgrServClass client in connections.ToArray())
				client.OnDeviceConnected?.Invoke(driveIndex);
		}

		public static void DeviceDisconnected(int driveIndex)
		{
			foreach (CISMgrServClass client in connections.ToArray())
				client.OnDeviceDisconnected?.Invoke(driveIndex);
		}

		public static void CameraConnected(string name)
		{
			foreach (CISMgrServClass client in connections.ToArray())
				client.OnCameraConnected?.Invoke(name);
		}
	}
}
