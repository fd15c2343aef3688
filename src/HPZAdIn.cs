using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;
using System.Diagnostics.CodeAnalysis; 
using System.Text;
using System.Xml;

using Microsoft.MediaCenter.AddIn;
using HPZISMgr;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Globalization;


namespace IXVEVO.LG.AddIn
{
	public partial class HPZAdIn : MarshalByRefObject, IAddInModule, IAddInEntryPoint
    { 
		/// <summary>
		/// Compared case-insensitively with each job's Status text, so "complete" and "COMPLETE"
		/// also count.
		/// </summary>
		private const string COMPLETE_STATUS = "Complete";

		/// <summary>
		/// Return values of GetDriveType; only removable and optical drives are scanned for images.
		/// </summary>
		private const uint DRIVE_REMOVABLE = 2;
		private const uint DRIVE_FIXED = 3;
		private const uint DRIVE_CDROM = 5;
		
		private CISMgrServClass m_ISMgr;
		private AddInHost m_oHost;
		private HostControl m_oMyHost; 
		private string m_sException;
		private string m_sCategory;
		private string m_sContext; 
		private System.Threading.Timer m_statusTimer;
		/// <summary>
		/// Keys are job ID strings. A job is added when first seen complete and never removed, so
		/// its notice is shown at most once per add-in lifetime.
		/// </summary>
		private Hashtable m_completedJobs;
		private StringBuilder m_rootDevDestFolder;


		[DllImport("Kernel32.dll")]  
		public static extern uint GetDriveType([In] string logicaldrive);
		private string _strLang = "EN";
		private string _strCountry = "US";
		private string _strLangCountry = "EN_US";
		private string _installedPath = "";
		private string m_curDrive = "";
		private bool m_bunloading = false;
		/// <summary>
		/// Keys are stored without spaces and in upper case; GetResourceString normalises lookups
		/// the same way.
		/// </summary>
		private IDictionary strings = new Hashtable();
		private bool m_bAcquiredStrings = false;
		
		public HPZAdIn()
			{                   
				m_ISMgr         = null;
				m_statusTimer   = null;
				m_sCategory     = String.Empty; 
				m_sContext      = String.Empty; 
				m_sException    = String.Empty;
				m_completedJobs = new Hashtable();
				m_rootDevDestFolder   = new StringBuilder();
			}  

       
		/// <summary>
		/// Ends every process named hpzismgr. Failures are kept in m_sException rather than thrown
		/// back to the host.
		/// </summary>
		public void Uninitialize() 
		{ 
			m_bunloading = true;
			Trace.WriteLine("--------->Addin Unitialized Called"); 
						  
			try
			{
					
				foreach (Process proc in System.Diagnostics.Process.GetProcessesByName("hpzismgr"))
				{

					if (string.Compare("hpzismgr", proc.ProcessName, true) == 0)
					{
					
						proc.Kill();
					
					}
				}

			}
			catch(Exception e)
			{
				m_sException = e.ToString();
			}                  
			
			Trace.WriteLine("Unitialize finished");
			
		} 
                   
		public void Initialize(IDictionary dictAppInfo, IDictionary dictEntryPoint)
			{ 
				                             
				try
				{
					
					// A missing "category" key throws here and is caught, leaving m_sCategory
					// empty, so Launch returns after the first scan.
					m_sCategory = dictEntryPoint["category"].ToString().ToLower();
					
				}
				catch (Exception e)
				{
					m_sException = e.Message; 
				} 
			}

		public void Launch(AddInHost host)
		{
			
			try
			{ 	
					                
					m_oHost     = host;
					m_oMyHost   = host.HostControl; 					               
					
					Init();

					//Maintain a list of all the drives with images.
					MaintainDriveList();					
					
					// Only the background entry point stays in the polling loop; any other
					// category returns after one scan.
					if((m_sCategory == null) || (String.Compare(m_sCategory,"background") != 0))
					{
						//Only the background entry point keeps watching.
						return;
					}
					
					// Start watching for files to be transfered while a device
					// is connected.
					TimerCallback callback = new TimerCallback(OnTimerCallback);
					

					while(true)
					{
						// Each pass waits one second, reports finished uploads, then rescans
						// drives. A drive is offered on the pass where it first shows images.
						System.Threading.Thread.Sleep(1000);
						CheckStatus();
						bool isnewDeviceConnected = false;
						bool isinMediaExperience = false; 
						try
						{
							
							// If the scan throws part way, both flags stay false for this pass. A
							// drive added before the throw is already listed and will not be
							// offered later.
							isnewDeviceConnected = 	MaintainDriveList();
							isinMediaExperience = m_oHost.ApplicationInfo.IsForegroundApplication;
							
						}
						catch(Exception e)
						{
							m_sException = e.ToString();

						}

						//Check to see if we are in the state where
						//we want to display the Device Connected dialog.
						if(isnewDeviceConnected && isinMediaExperience != false)
						{
							if(m_curDrive != "")
							{
								// Set before asking, so the current volume changes even if the
								// user declines.
								m_ISMgr.CurrentDriveVolume = m_curDrive;
								
								//We are in full screen mode so launch the dialog immediately. But only if
								//this is one of the drive letters that are NEW to the application.

								int retVal = m_oMyHost.Dialog(GetResourceString("DeviceDetected2"), GetResourceString("IXVEVO IMAGE ZONE "), 12, /* infinte timeout */ (-1), true);
							
								/*
							
								retVal
								0		IDOK 
								1		IDCANCEL 
								2		IDYES
								3		IDNO 
								4		IDABORT 
								5		IDRETRY 
								6		IDIGNORE 
								7		IDCLOSE 
								8		IDHELP 
								9		IDTRYAGAIN 
								10		IDCONTINUE
                
							
								Style

								0		MB_OK 
								1		MB_OKCANCEL 
								2		MB_ABORTRETRYIGNORE 
								3		MB_YESNOCANCEL 
								4		MB_YESNO 
								5		MB_RETRYCANCEL 
								6		MB_CANCELTRYCONTINUE 
							
								7		MB_INFORMATION 
								8		MB_QUESTION 
								9		MB_WARNING 
								10		MB_ERROR 
								11		MB_ICONMASK 

								12		MB_FORCEFOREGROUND 
								13		MB_FORCEACTIVE 
								14		MB_FORCESURFACE - vista only                        
								15		MB_FORCEICONIC - vista only 
								16		MB_ICONINSECURE - vista only 
								17		MB_MODAL - vista only 
							
								18		IDOKTIMEOUT is returned when previous method is called 
										and user chooses an option prior to the timeout ending.  

								-1		is passed in timeout to keep dialog on until user           
							
								*/

								if(2 == retVal)
								{
									//Navigate to Images tabpage to show the images on device
									//Open HIZ Launcher Page
									Guid guidAppId = new Guid("{ae804109-f3a3-4fe0-8379-518463da7395}");
									object oJournalEntry = "{B868EA1B-DF4B-41e6-AFD4-5149CFC42F0C}\\{912D46DE-0747-4eb5-9D0C-CD8FB966427B}";
									m_oMyHost.NavigateToPage(guidAppId, oJournalEntry);         
								}
							
							}
							
							

						}
						else if (isnewDeviceConnected)
						{

							if(!isinMediaExperience)
							{
				
								try
								{
									
									//We are in some other Media Experience mode so display the dialog
									//unless the user is in fullscreen mode.

									if(!(IsUserInMediaFullscreen()))
									{							    
										int retVal = m_oMyHost.Dialog(GetResourceString("DeviceDetected"), GetResourceString("IXVEVO IMAGE ZONE "), 12, /* infinte timeout that ends with user choice */ (-1), true);
                                                                       
										if(2 == retVal)
										{
											Trace.WriteLine("Drive Letter to navigate to: "+ m_curDrive);
										
											if(m_curDrive != "")
											{
												//Updated the current drive volume to show the new camera 
												//drive letter.
												try
												{
													m_ISMgr.CurrentDriveVolume = m_curDrive;
													//Navigate to Images tabpage to show the images on device
													//Open HIZ Launcher Page
													Guid guidAppId = new Guid("{ae804109-f3a3-4fe0-8379-518463da7395}");
													
													object oJournalEntry = "{B868EA1B-DF4B-41e6-AFD4-5149CFC42F0C}\\{912D46DE-0747-4eb5-9D0C-CD8FB966427B}";
													m_oMyHost.NavigateToPage(guidAppId, oJournalEntry);
													
												}
												catch(Exception e)
												{
													m_sException = e.ToString();
												}

											}


										}
									}
								
								}
								catch(System.Threading.ThreadAbortException e)
								{
									m_sException = e.Message;                                      
									// The runtime raises ThreadAbortException again at the end of
									// this catch, so the outer handlers still run.
									break; 
								}
								catch(Exception e)
								{
									m_sException = e.Message;
								}
								
							}
						}

					}


			}
			catch(System.Threading.ThreadAbortException e)
			{ 

					m_statusTimer.Dispose();
					m_ISMgr.Disconnect();
					Marshal.ReleaseComObject(m_ISMgr);
					m_sException = e.Message;    
					
			}
			catch(Exception e)
			{ 

					m_statusTimer.Dispose();
					m_ISMgr.Disconnect();
					Marshal.ReleaseComObject(m_ISMgr);
					m_sException = e.Message;    
			}                   
			finally
			{	
				m_ISMgr.Disconnect();
				Marshal.ReleaseComObject(m_ISMgr);
		        	

			}
                   
		}
			
		
		/// <summary>
		/// Connects to the ISMgr server, hands it the device handlers and starts the device-message
		/// window on a thread of its own, since its Load needs a message loop.
		/// </summary>
		private void Init()
		{
			m_ISMgr = new CISMgrServClass();
			m_ISMgr.OnDeviceConnected    += new ISMgrEventHandler(OnDeviceConnected);
			m_ISMgr.OnDeviceDisconnected += new ISMgrEventHandler(OnDeviceDisconnected);
			m_ISMgr.OnCameraConnected    += new ISMgrEventHandler(OnCameraConnected);

			Thread formThread = new Thread(delegate() { Application.Run(new HiddenForm()); });
			formThread.IsBackground = true;
			formThread.Start();
		}

		public void OnTimerCallback(object stateinfo)
		{			
				
			CheckStatus();				

		}

		private bool ISInstantShareUploading()
		{

			string stat              = m_ISMgr.Status;
							
			if(stat.Length > 50)
			{
				return true;
			}

			return false;
			
		}

		/// <summary>
		/// Same shutdown as Uninitialize, reached from CheckStatus once m_bunloading is set.
		/// </summary>
		private void ExitApp()
		{


			try
			{
				
				foreach (Process proc in System.Diagnostics.Process.GetProcessesByName("hpzismgr"))
				{

					if (string.Compare("hpzismgr", proc.ProcessName, true) == 0)
					{
					
						proc.Kill();
					
					}
				}

			}
			catch(Exception e)
			{
				m_sException = e.ToString();
			}				

		}


		/// <summary>
		/// Runs on the polling thread. Any failure, such as malformed XML, is swallowed so the loop
		/// keeps going.
		/// </summary>
		private void CheckStatus()
		{

					
			try
			{
						
						Trace.WriteLine("------> Addin Callback timer");
						if(m_ISMgr != null)
						{

							if(m_bunloading)
							{

								ExitApp();
								return;

							}

							//Keep this operation protected
							string stat              = m_ISMgr.Status;
							
							// A status of 50 characters or fewer is treated as holding no jobs and
							// is not parsed.
							if(stat.Length > 50)
							{
								XmlDocument xmldoc = new XmlDocument();
								xmldoc.LoadXml(stat);
														
								XmlNodeList jobIDList               = xmldoc.SelectNodes("//JobID");
								XmlNodeList idList                  = xmldoc.SelectNodes("//ID");
								XmlNodeList statusList              = xmldoc.SelectNodes("//Status");
								XmlNodeList totalNumberList         = xmldoc.SelectNodes("//ImagesTotalNum");
								XmlNodeList currentNumberList       = xmldoc.SelectNodes("//ImagesCurrentNum");
								XmlNodeList currentNameList         = xmldoc.SelectNodes("//ImagesCurrentName");
								XmlNodeList jobCompleteList         = xmldoc.SelectNodes("//JobPercentComplete");
				
								// The node lists are matched by position: the i-th Status belongs
								// to the i-th JobID. If Status has fewer nodes, Item(i) is null
								// and the pass ends in the catch below.
								for(int i=0; i < jobIDList.Count; i++)
								{
				
									Trace.WriteLine("-------------> Job Status: " + statusList.Item(i).InnerText);
									Trace.WriteLine("-------------> Job ID: " + jobIDList.Item(i).InnerText);

									if((String.Compare(statusList.Item(i).InnerText, COMPLETE_STATUS, true, CultureInfo.InvariantCulture) == 0) &&  (m_completedJobs.ContainsKey(jobIDList.Item(i).InnerText) == false))
									{

										//Job is complete. Remember it so it is reported only once.
										m_completedJobs[jobIDList.Item(i).InnerText] = COMPLETE_STATUS;
										
										
										// The job was recorded above, so a user in full screen
										// never sees this notice later.
										if(IsUserInMediaFullscreen() == true)
										{
											Trace.WriteLine("------------->user is in full screen but job is complete");
											
										}
										else
										{
											Trace.WriteLine("------------->user is not in full screen but job is complete");
											// Timeout 30 instead of the -1 used for drive prompts,
											// so this notice does not wait for the user.
											m_oMyHost.Dialog(GetResourceString("Uploadcomplete"), GetResourceString("HPIS"), 1, 30, true); 
										}
									}
								}            	

							}
						}
			}
			catch(Exception e)
			{
				m_sException = e.ToString();
			}						
		}

		/// <summary>
		/// Any failure reading CurrentExperience counts as not full screen, so callers go on to
		/// show their dialog.
		/// </summary>
		private bool IsUserInMediaFullscreen()
		{
			
			MediaExperience mediaExperience = null;

			try
			{
				mediaExperience = m_oHost.CurrentExperience;
			}
			catch(Exception e)
			{
				m_sException = e.ToString();
			}

			if(mediaExperience != null)
			{
				if(mediaExperience.IsFullScreen == true)
				{
					return true;
				}
			}


			return false;			
			
		}

		/// <summary>
		/// Depth-first search. A folder holding autorun.mcl, autorun.inf or autorun.ini counts as
		/// having no images even if it has some, but its parent keeps searching other subfolders.
		/// Missing or unreadable folders give false.
		/// </summary>
		private bool ContainsImagesInFolders(string parentfolder)
		{

			try
			{
				if(true == Directory.Exists(parentfolder))
				{
				
					String[] subfolders          = Directory.GetDirectories(parentfolder);
					// Matching is case-insensitive, and a three-letter pattern also matches longer
					// extensions, so "*.tif" already finds ".tiff" files.
					String[] extensions          =  {"*.jpg", "*.jpeg", "*.bmp", "*.png", "*.gif", "*.tif", "*.tiff", "*.pcx", "*.dcx" };
					String[] files               =  Directory.GetFiles(parentfolder); 
					
					if(files != null)
					{
					
						foreach (string f in files)
						{
							string localfileName = Path.GetFileName(f);

							if((String.Compare(localfileName, "autorun.mcl", true) == 0) ||
							   ((String.Compare(localfileName, "autorun.inf", true) == 0)) ||
								(String.Compare(localfileName, "autorun.ini", true) == 0))
							{
						
								return false;
							
							}  
				  
						}

					}
                		
					foreach(string ext in extensions)
					{

						try
						{				
							// A failing pattern is logged and the next one is tried.
							String[] tempfiles = Directory.GetFiles(parentfolder, ext); 

							if(tempfiles != null)
							{
								if(tempfiles.Length > 0)
								{

									return true;
								}
							}
						}
						catch(Exception e)
						{ 

							m_sException = e.ToString();
							
						}				
					}
					             		
					foreach(string itemFolder in subfolders)
					{
						DirectoryInfo folderInfo  = new DirectoryInfo(itemFolder);
				        
						// A folder with any of these attributes is skipped together with
						// everything under it.
						if( (folderInfo.Attributes & FileAttributes.Hidden) == 0
							&& (folderInfo.Attributes & FileAttributes.System) == 0
							&& (folderInfo.Attributes & FileAttributes.Compressed) == 0
							&& (folderInfo.Attributes & FileAttributes.Temporary) == 0)
						{
			
							if(ContainsImagesInFolders(itemFolder) == true)
							{
								return true;
							}
						}
					}



				}

			}
			catch (Exception e)
			{

				m_sException = e.Message; 
				
			}                      

			return false;
		}

		/// <summary>
		/// CameraPaths is a semicolon-separated list. Null or empty is replaced outright; a path
		/// already present, in any case, is left alone. Adding "F:\" to "E:\" gives "E:\;F:\".
		/// </summary>
		private void AddCamerapath(string cameraPath)
		{
			//First get the existing drive letters.....
			string tempdriveletters = m_ISMgr.CameraPaths;
	

			if(tempdriveletters == null)
			{
				m_ISMgr.CameraPaths = cameraPath;
				Trace.WriteLine("Added camerapath: "+ m_ISMgr.CameraPaths);	 
				return;
			}

			if(tempdriveletters == "")
			{
				m_ISMgr.CameraPaths = cameraPath;
				Trace.WriteLine("Added camerapath: "+ m_ISMgr.CameraPaths);	
				return;
			}

			string[] driveArray = tempdriveletters.Split(';');

			foreach(string item in driveArray)
			{
				if(String.Compare(cameraPath, item, true, CultureInfo.InvariantCulture) == 0)
				{
					return;
				}
			}

			tempdriveletters += ";";
			tempdriveletters += cameraPath;
			m_ISMgr.CameraPaths = tempdriveletters;


		}

		/// <summary>
		/// Rebuilds the list without every case-insensitive match; removing the only entry leaves
		/// "".
		/// </summary>
		private void RemoveCamerapath(string camerapath)
		{
			//First get the existing drive letters.....
			string tempdriveletters = m_ISMgr.CameraPaths;
	

			if(tempdriveletters == null)
			{
				Trace.WriteLine("Removed Drive letter: "+ m_ISMgr.CameraPaths);	 
				return;
			}

			if(tempdriveletters == "")
			{
				Trace.WriteLine("Removed Drive letter: "+ m_ISMgr.CameraPaths);	
				return;
			}

			string[] driveArray = tempdriveletters.Split(';');
			tempdriveletters = "";

			foreach(string item in driveArray)
			{
				if(String.Compare(camerapath, item, true, CultureInfo.InvariantCulture) != 0)
				{
					if(tempdriveletters == "")
					{
						tempdriveletters = item;
					}
					else
					{
						tempdriveletters += ";";
						tempdriveletters += item;					
					}
				}
			}		

			m_ISMgr.CameraPaths = tempdriveletters;
			Trace.WriteLine("Removed Drive letter: "+ m_ISMgr.CameraPaths);	
				
		}


		///<summary>
		///Maintains the current list of drives that contains
		///images
		///</summary>
		private bool MaintainDriveList()
		{				
			//Get a list of the logical drives
			string[] myDrives = Directory.GetLogicalDrives();
			// The root of the process's current directory is excluded along with A:\.
			string systemDrive = Directory.GetDirectoryRoot(Environment.CurrentDirectory);
			bool isNewDriveConnected = false;

			foreach (string driveLetter in myDrives)
			{

				uint driveType = GetDriveType(driveLetter);

				if (driveType == DRIVE_CDROM || driveType == DRIVE_REMOVABLE)
				{
					if (driveType != DRIVE_FIXED || String.Compare(driveLetter.ToLower(), "d:\\") != 0)
					{
						// Ignore the A drive
						if ((String.Compare(driveLetter.ToLower(), "a:\\") != 0) && (String.Compare(systemDrive.ToLower(), driveLetter.ToLower(), true) != 0))
						{
					
							//Check to see if the drive is already contained in our list
							//of drives
							if(false == IsDriveInList(driveLetter))
							{
								//If the drive is new scan the drive to see if it contains
								//images. If it does then insert the drive into the list.
								if(true == Directory.Exists(driveLetter) && ContainsImagesInFolders(driveLetter))
								{

									isNewDriveConnected = AddDriveLetter(driveLetter);
								
									if(isNewDriveConnected == true)
									{
										m_curDrive = driveLetter;
									}
								
								}
								

							} 
							else
							{
								//The drive exists in our list. Let's check to see if
								//the drive should be removed. If it has no images or
								//autorun files then we can assume it is getting disconnected
								//and we will want to completely remove the drive from our list.
								if(false == ContainsImagesInFolders(driveLetter))
								{
								
									//Remove the drive from the HPZ list.
									RemoveDriveLetter(driveLetter);
									// "E:\" gives 69 - 65 = 4.
									int myDriveNum = DriveLetterIndex(driveLetter);
									m_ISMgr.UpdateDisconnectDevice(myDriveNum);
								
									

								}


							}


						}
					}
				}

			}
			return isNewDriveConnected;
		}


		///<summary>
		///Checks whether a drive letter is in the list of
		///drives with images.
		///</summary>
		private bool IsDriveInList(string newdriveLetter)
		{
			
			//First get the existing drive letters.....
			string tempdriveletters = m_ISMgr.DrivesWithImages;
	

			if(tempdriveletters == null)
			{
				return false;
			}

			if(tempdriveletters == "")
			{
				return false;
			}

			string[] driveArray = tempdriveletters.Split(';');

			foreach(string item in driveArray)
			{
				if(String.Compare(newdriveLetter, item, true, CultureInfo.InvariantCulture) == 0)
				{
					return true;
				}
			}
				
			return false;

		}
		///<summary>
		///Adds a new drive letter to the list of drives with images
		///</summary>
		private bool AddDriveLetter(string newdriveLetter)
		{
			//First get the existing drive letters.....
			string tempdriveletters = m_ISMgr.DrivesWithImages;
	
			
			if(tempdriveletters == null)
			{
				m_ISMgr.DrivesWithImages = newdriveLetter;
				return true;
			}

			if(tempdriveletters == "")
			{
				m_ISMgr.DrivesWithImages = newdriveLetter;
				return true;
			}

			if(IsDriveInList(newdriveLetter) == true)
			{
				return false;
			}

			tempdriveletters += ";";
			tempdriveletters += newdriveLetter;
			m_ISMgr.DrivesWithImages = tempdriveletters;	
			return true;


		}

		///<summary>
		///Removes a drive letter from the list of drives with images
		///</summary>
		private void RemoveDriveLetter(string olddriveLetter)
		{
			
			try
			{
			
				//First get the existing drive letters.....
				string tempdriveletters = m_ISMgr.DrivesWithImages;
	
				
				if(tempdriveletters == null)
				{
					return;
				}

				if(tempdriveletters == "")
				{
					return;
				}

				string[] driveArray = tempdriveletters.Split(';');
				tempdriveletters = "";
		
				Trace.WriteLine("Drive letters available before removed: "+ m_ISMgr.DrivesWithImages);	
				foreach(string item in driveArray)
				{
					if(String.Compare(olddriveLetter, item, true, CultureInfo.InvariantCulture) != 0)
					{
						if(tempdriveletters == "")
						{
							tempdriveletters = item;
						}
						else
						{
							tempdriveletters += ";";
							tempdriveletters += item;					
						}
					}
				}

				m_ISMgr.DrivesWithImages = tempdriveletters;
				Trace.WriteLine("Drive letters available after removed: "+ m_ISMgr.DrivesWithImages);	
							

			}
			catch(Exception ex)
			{

			m_sException = ex.ToString();     
			}         		

		}

		public void Transfer(Object data)
		{

		}

		public void OnNotifyError()
		{


		}

		public void OnISStatus(
			object jobIdList, 
			object idList, 
			object statusList, 
			object totalNumberList, 
			object currentNumberList,
			object currentNameList,
			object jobCompleteList)
		{	
			
			
		}
		/// <summary>
		/// driveIndex is a boxed int from 0 to 25. Any other number gives "", which fails
		/// Directory.Exists, so nothing happens; a box of another type throws InvalidCastException
		/// to the caller.
		/// </summary>
		public void OnDeviceConnected(object driveIndex)
		{
			
			
				
			if(driveIndex != null)
			{

				string driveLetterPath = BuildDrivePath((int)driveIndex);

				if(!(IsDriveInList(driveLetterPath)))
				{
					if(true == Directory.Exists(driveLetterPath) && ContainsImagesInFolders(driveLetterPath))
					{
						AddDriveLetter(driveLetterPath);

						// In the foreground the prompt is shown even in full screen, and the
						// method returns without reaching the check below.
						if(m_oHost.ApplicationInfo.IsForegroundApplication == true)
						{

							m_ISMgr.CurrentDriveVolume = driveLetterPath;

							//We are in full screen mode so launch the dialog immediately. But only if
							//this is one of the drive letters that are NEW to the application.

							int retVal = m_oMyHost.Dialog(GetResourceString("DeviceDetected2"), GetResourceString("IXVEVO IMAGE ZONE "), 12, /* infinte timeout */ (-1), true);

							if(2 == retVal)
							{
								//Navigate to Images tabpage to show the images on device
								//Open HIZ Launcher Page
								Guid guidAppId = new Guid("{ae804109-f3a3-4fe0-8379-518463da7395}");
								object oJournalEntry = "{B868EA1B-DF4B-41e6-AFD4-5149CFC42F0C}\\{912D46DE-0747-4eb5-9D0C-CD8FB966427B}";
								m_oMyHost.NavigateToPage(guidAppId, oJournalEntry);         
							}
							
							
							return;
						}
							
						try
						{
							
							if(!(IsUserInMediaFullscreen()))
							{
							
								int retVal = m_oMyHost.Dialog(GetResourceString("DeviceDetected"), GetResourceString("IXVEVO IMAGE ZONE "), 12, /* infinte timeout */ (-1), true);
									
								if(2 == retVal)
								{
									m_ISMgr.CurrentDriveVolume = driveLetterPath;
									//Navigate to Images tabpage to show the images on device
									//Open HIZ Launcher Page
									Guid guidAppId = new Guid("{ae804109-f3a3-4fe0-8379-518463da7395}");
									
									object oJournalEntry = "{B868EA1B-DF4B-41e6-AFD4-5149CFC42F0C}\\{912D46DE-0747-4eb5-9D0C-CD8FB966427B}";
									m_oMyHost.NavigateToPage(guidAppId, oJournalEntry);
								}
							}
								
						}
						catch(Exception ex)
						{
							m_sException = ex.ToString();
						}
								
					}		
				}
			}
			
		}

		/// <summary>
		/// Only the list entry is removed; unlike the polling scan, UpdateDisconnectDevice is not
		/// called here.
		/// </summary>
		public void OnDeviceDisconnected(object driveIndex)
		{	
			
			
			if(driveIndex != null)
			{
				
				string driveLetter = BuildDrivePath((int)driveIndex);

				try
				{
				
					Trace.WriteLine("Drive Leter to remove: "+ driveLetter);
					RemoveDriveLetter(driveLetter);
				}
				catch(Exception ex)
				{
					m_sException = ex.ToString();
				}
			}
					
		}

		public void OnCameraConnected(object devicename)
		{	
			
			m_oMyHost.Dialog(GetResourceString("CameraUSBSetting1") + "\n" + GetResourceString("CameraUSBSetting2"), GetResourceString("IXVEVO IMAGE ZONE "), 1, /* infinte timeout */ (-1), true);
			

		}

		public void OnCameraDisconnected(object devicename)
		{	
		

		}

		private string GetLangCountryInfo()
		{

			// "en-US" becomes "EN_US", giving "EN" and "US". The culture name must have a region
			// part: "en" has no second part, and Split('_')[1] throws.
			string localLangCountry = Thread.CurrentThread.CurrentCulture.Name.ToUpper().Replace("-", "_");
		
			_strLang		= localLangCountry.Split('_')[0];
			_strCountry		= localLangCountry.Split('_')[1];	
			_strLangCountry	= _strLang +"_"+ _strCountry;

			return _strLangCountry;

		}


		/// <summary>
		/// English of any region maps to "default", Chinese (PRC) to "ZH_CN", and any other culture
		/// to its language only, so "fr-FR" gives "FR".
		/// </summary>
		public string GetLangAbbreviation()
		{
            string currentCulture = GetLangCountryInfo();
			string strRcLanguage = "default"; //HPZ support
			currentCulture = currentCulture.ToUpper();

			if(String.Compare(_strLang, "EN", true) == 0) 
			{
				 strRcLanguage = "default";    //support English as default
			}
			else if(String.Compare(currentCulture, "ZH_CN", true) == 0) 
			{
				strRcLanguage = currentCulture;
			}
			else 
			{			
				strRcLanguage = _strLang;
			}			
			
			return strRcLanguage;
		}

		private void AcquireResourceStrings()
		{
			if(!m_bAcquiredStrings)
			{
				// Set before the file is read, so a missing or failing file is never retried and
				// lookups then return the "Missing ID:" text.
				m_bAcquiredStrings = true;		
				string currentLanguage = "default";
				string path = GetHPIZPath();
				// The registry path is joined without a separator, so it must end with a
				// backslash. If no path is found, "res\lg.gstr" (res/lg.gstr off Windows) is
				// resolved against the current directory.
				path = path + "res" + Path.DirectorySeparatorChar + "lg.gstr";
				currentLanguage = GetLangAbbreviation();
				if(!File.Exists(path)) return;
		
				using(TextReader reader = new FileInfo(path).OpenText())
				{
					string sectionName = "";
					bool inSection = false;
					string anyContent = reader.ReadLine();
					while (anyContent != null) 
					{
						anyContent = anyContent.Trim();
						// Lines of two characters or fewer are skipped, so an entry needs at least
						// "a=b".
						if(anyContent.Length > 2) 
						{
							//Starting a new section?
							if(anyContent[0] == '[')
							{
								//Already found the language we want, just return
								if(inSection)
								{
								
									// Reading stops at the first header after the matching section; a
									// later section with the same name is never read.
									return;
								}

								int index = anyContent.IndexOf(']');
								if (index > -1) 
								{
									sectionName = anyContent.Substring(1, index - 1).Trim().ToUpper();
								}
								inSection = false;
								if(String.Compare(sectionName,currentLanguage,true) == 0) 
								{ 
									inSection = true; 
								}
							}
							else 
							{
								//Do we want this string
								if(inSection && anyContent[0] != ';' && anyContent[0] != '#')
								{
									int index = anyContent.IndexOf('=');
									if (index > -1) 
									{
										string name = anyContent.Substring(0, index).Trim().Replace(" ","").ToUpper(); //Strip spaces, make upper case
										string strValue = anyContent.Substring(index+1).Trim();

										// A repeated key overwrites the earlier value.
										strings[name] = strValue;
									}
								}
							}
						}
						anyContent = reader.ReadLine();
					}
				}
			}
		}

		/// <summary>
		/// A path that is found is cached. A missing key or value returns "" and is looked up again
		/// on the next call.
		/// </summary>
		private string GetHPIZPath()
		{

			string path = "";
                    
			if(_installedPath == "")
			{

				using(RegistryKey regKeyiZone = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\hpqthb08.exe"))
				{
                
					if(regKeyiZone != null)
					{
						object objizonepath = regKeyiZone.GetValue("Path");

						if(objizonepath != null)
						{
							path = (string)objizonepath;
							_installedPath = path;
						}

						regKeyiZone.Close();

					}                     
				}                 

			}
			else
			{

				return _installedPath;
			
			}


			//Path found....


			return path;

		}


		public string GetResourceString(string ID)
		{
			//Only load the resource strings once
			AcquireResourceStrings();

			// "IXVEVO IMAGE ZONE " becomes "IXVEVOIMAGEZONE". A missing entry returns "Missing
			// ID:" followed by the ID as passed.
			string tempID = ID.Replace(" ","").ToUpper(); //Strip spaces, make upper case
			string defaultMissingStr = "Missing ID:" + ID;

			if(strings.Contains(tempID)) 
			{
				return (string)strings[tempID];
			}
			else 
			{
				return defaultMissingStr;
			}
		
		}

		/// <summary>
		/// 0 gives "A:\" and 4 gives "E:\"; indexes outside 0 to 25 give "".
		/// </summary>
		public string BuildDrivePath(int driveLetterIndex)
		{
			if(driveLetterIndex >= 0 && driveLetterIndex <= 25)
			{
				StringBuilder rootpath     = new StringBuilder("Z:\\");
				int value                  = 65 + driveLetterIndex;
				rootpath[0]                = (char)value;
				return rootpath.ToString();   	
			}
			else
			{
				return "";

			}

		}

		/// <summary>
		/// This maps back from BuildDrivePath only for upper-case letters: "e:\" gives 101 - 65 =
		/// 36. An empty string gives -1, and null throws on Length.
		/// </summary>
		public int DriveLetterIndex(string driveLetterPath)
		{

			//The drive letter is derived from the driverLetterPath
			//string.
				if(driveLetterPath != "" && driveLetterPath.Length > 0)
				{
					return Convert.ToInt32(driveLetterPath[0]) - 65;
				}
				else
				{
					return -1;
                
				}	

		}
	}
}
