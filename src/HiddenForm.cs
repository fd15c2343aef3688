using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace IXVEVO.LG.AddIn
{
	/// <summary>
	/// Form that registers for and receives device messages.
	/// </summary>
	public class HiddenForm : System.Windows.Forms.Form
	{
		
		/// <summary>
		/// Zero until the form loads. RegisterWindowMessage hands out ids from 0xC000 to 0xFFFF, so
		/// a registered value never equals a system message.
		/// </summary>
		private uint m_appMsg = 0;
		private uint m_appMsgHwnd;
		private const int HWND_BROADCAST = 0xFFFF;
		
		[DllImport("USER32.DLL")]
		private static extern uint RegisterWindowMessage(string message);

		[DllImport("USER32.DLL")]
		static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HiddenForm()
		{
			InitializeComponent();
			
			this.Load += new EventHandler(HiddenForm_Load);
			TopLevel = true;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
				
		/// <summary>
		/// Only the HPZ_DEVICE message is consumed here; every other message has to reach
		/// base.WndProc, or the form would stop painting, moving and closing.
		/// </summary>
		protected override void WndProc(ref Message m) 
		{
		
			// Listen for the registered device message.
			
			if ((int)m_appMsg == m.Msg)
			{
				
				Trace.WriteLine("here");
				Trace.WriteLine("Device is connected....");
				return;
			}
			else
			{
				//Calls the defualt window procedure for messages that
				//we don't handle	
				Trace.WriteLine("Message Value in WndProc: "+ m.Msg.ToString());		
				base.WndProc(ref m);
				return;
				
			}
		}
		

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			//
			// HiddenForm
			//
			this.components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "HiddenForm";
		}
		#endregion
		
		private void HiddenForm_Load(Object sender, System.EventArgs e)
		{
				
			//Set the minimum size of our form since it HAS to be
			//rendered in order to get message from Windows.
			// Set the form height and width as well as the load point
			Height = 100;
			Width = 100;
			Top = 0;
			Left = 0;
			ShowInTaskbar = true;
			// Set the opacity to full
			Opacity = 100;
			// Register the device and window messages and announce
			// this window's handle
			m_appMsg = RegisterWindowMessage("HPZ_DEVICE");
			m_appMsgHwnd = RegisterWindowMessage("HPZ_WND");
			
			// Posted only after both names are registered, with this form's handle in wParam, so
			// windows listening for HPZ_WND know where to post HPZ_DEVICE.
			PostMessage ((IntPtr) HWND_BROADCAST, m_appMsgHwnd, Handle, IntPtr.Zero);

			Trace.WriteLine("HIDDEN FORM HPZ_DEVICE Handle Value: "+ Handle.ToString());		
			Trace.WriteLine("HIDDEN FORM HPZ_DEVICE Message Value: "+ m_appMsg.ToString());		
			
		}

	}
}
