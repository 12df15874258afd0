/*
 * NUnit tests drive Form1 from outside by reading its private fields and invoking its private
 * handlers through reflection. Because ticks and clicks only arrive while messages are pumped,
 * PumpUntil pumps the message loop until a condition holds. Other tests run Main itself, or wait
 * in a modal box, with a WinForms timer acting from inside that loop. The checks cover registry
 * values under the current user and the adapter state read back through Module1. Each test starts
 * with the three display settings at 0, and teardown stops the refresh timer before the form is
 * disposed.
 */
namespace WiFiEnhancer.Tests
{
	using System;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using NUnit.Framework;

	[TestFixture]
	public class Form1Tests
	{
		const string SettingsKey = @"Software\WLAN Optimizer .NET";
		const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
		Form1 form;

		/// <summary>
		/// GetField returns null for an unknown name, so a misspelt field fails with
		/// NullReferenceException rather than an assertion.
		/// </summary>
		static object Field(Form form, string name)
		{
			return typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static void Click(Form form, string handler)
		{
			// Handlers receive the form as sender and null as EventArgs.
			typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] {form, null});
		}

		/// <summary>
		/// Polls every 20 ms for at most 10 s. The condition is checked one last time at the end,
		/// so a state reached during the final pump still counts.
		/// </summary>
		static bool PumpUntil(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return condition();
		}

		static void SaveSettings(int alwaysOnTop, int hideTaskbarButton, int minimizeToTray)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey);
			key.SetValue("AlwaysOnTop", alwaysOnTop, RegistryValueKind.DWord);
			key.SetValue("HideTaskbarButton", hideTaskbarButton, RegistryValueKind.DWord);
			key.SetValue("MinimizeToTray", minimizeToTray, RegistryValueKind.DWord);
			key.Close();
		}

		/// <summary>
		/// Reads the first adapter in the form's list, so a Form1 must already exist. The int is
		/// copied out of the native buffer before the buffer is freed.
		/// </summary>
		static unsafe int QueryAdapter(Module1.WLAN_INTF_OPCODE opCode)
		{
			uint size;
			int* data;
			int valueType;
			Assert.AreEqual(0, Module1.WlanQueryInterface(Module1.ClientHandle, ref Module1.pInterfaceInfoList->InterfaceInfo.InterfaceGuid, opCode, IntPtr.Zero, out size, out data, out valueType));
			int value = *data;
			Module1.WlanFreeMemory(data);
			return value;
		}

		static bool AdapterOptimized()
		{
			// Optimized means background scanning is off (0) and media streaming mode is on (1).
			return QueryAdapter(Module1.WLAN_INTF_OPCODE.wlan_intf_opcode_background_scan_enabled) == 0
				&& QueryAdapter(Module1.WLAN_INTF_OPCODE.wlan_intf_opcode_media_streaming_mode) == 1;
		}

		static unsafe void SetAdapterDefaults()
		{
			int on = 1, off = 0;
			// Return codes are ignored; 4 is the size of the int passed by ref.
			Module1.WlanSetInterface(Module1.ClientHandle, ref Module1.pInterfaceInfoList->InterfaceInfo.InterfaceGuid, Module1.WLAN_INTF_OPCODE.wlan_intf_opcode_background_scan_enabled, 4, ref on, IntPtr.Zero);
			Module1.WlanSetInterface(Module1.ClientHandle, ref Module1.pInterfaceInfoList->InterfaceInfo.InterfaceGuid, Module1.WLAN_INTF_OPCODE.wlan_intf_opcode_media_streaming_mode, 4, ref off, IntPtr.Zero);
		}

		// The form's timer is not among its components, so it is stopped here before the
		// adapter list that its ticks read is freed.
		static void Stop(Form form)
		{
			((System.Timers.Timer)Field(form, "timerRefreshStatus")).Stop();
			form.Dispose();
		}

		[SetUp]
		public void Start()
		{
			// With all three display settings at 0, a new form starts visible and not topmost.
			SaveSettings(0, 0, 0);
		}

		[TearDown]
		public void End()
		{
			// A test may already have disposed the form through Stop.
			if (form != null && !form.IsDisposed)
			{
				Stop(form);
			}
		}

		[Test]
		public void StatusOptimizesTheAdapterAndKeepsItOptimized()
		{
			form = new Form1();
			Label label = (Label)Field(form, "labelStatus");
			Assert.AreEqual("Stand-in Wireless Network Adapter", ((GroupBox)Field(form, "groupBoxStatus")).Text);
			Assert.IsTrue(PumpUntil(() => label.Text == "Optimized"));
			Assert.IsTrue(AdapterOptimized());
			Assert.AreEqual("Optimized", ((NotifyIcon)Field(form, "trayIcon")).Text);

			// Once the adapter is back to its defaults, the form is expected to re-optimize it
			// while the label still reads Disabled, and to show Optimized only on a later pump.
			SetAdapterDefaults();
			Assert.IsTrue(PumpUntil(AdapterOptimized));
			Assert.AreEqual("Disabled", label.Text);
			Assert.IsTrue(PumpUntil(() => label.Text == "Optimized"));
		}

		[Test]
		public void StartsWithoutAdapterShowingDisabled()
		{
			Environment.SetEnvironmentVariable("WLANAPI_NO_ADAPTER", "1");
			try
			{
				// The constructor runs while WLANAPI_NO_ADAPTER is set, and finally clears the
				// variable even if construction throws, so later tests don't see it.
				form = new Form1();
			}
			finally
			{
				Environment.SetEnvironmentVariable("WLANAPI_NO_ADAPTER", null);
			}
			Assert.IsTrue(form.Visible);
			Assert.AreEqual("Disabled", ((Label)Field(form, "labelStatus")).Text);
			Assert.IsFalse(((System.Timers.Timer)Field(form, "timerRefreshStatus")).Enabled);
		}

		[Test]
		public void ApplySavesSettingsAndTheNextStartReadsThem()
		{
			form = new Form1();
			foreach (string box in new string[] {"checkBoxAlwaysOnTop", "checkBoxHideTaskbar", "checkBoxMinimizeToTray", "checkBoxAutorun"})
			{
				((CheckBox)Field(form, box)).Checked = true;
			}
			// With all four boxes checked, Apply makes the form topmost, drops its taskbar button
			// and hides it; Autorun stores the executable path as the Run value.
			Click(form, "buttonApply_Click");
			Assert.IsTrue(form.TopMost);
			Assert.IsFalse(form.ShowInTaskbar);
			Assert.IsFalse(form.Visible);
			RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey);
			foreach (string name in new string[] {"AlwaysOnTop", "HideTaskbarButton", "MinimizeToTray", "Autorun"})
			{
				Assert.AreEqual(1, key.GetValue(name), name);
			}
			Assert.AreEqual(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(RunKey).GetValue("WLAN Optimizer"));

			((CheckBox)Field(form, "checkBoxAutorun")).Checked = false;
			// Unchecking Autorun and applying again stores 0 and deletes the Run value.
			Click(form, "buttonApply_Click");
			Assert.AreEqual(0, Registry.CurrentUser.OpenSubKey(SettingsKey).GetValue("Autorun"));
			Assert.IsNull(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("WLAN Optimizer"));
			Stop(form);

			// A fresh form is expected to restore every box from the values saved above.
			form = new Form1();
			Assert.IsTrue(((CheckBox)Field(form, "checkBoxAlwaysOnTop")).Checked);
			Assert.IsTrue(((CheckBox)Field(form, "checkBoxHideTaskbar")).Checked);
			Assert.IsFalse(form.ShowInTaskbar);
			Assert.IsTrue(((CheckBox)Field(form, "checkBoxMinimizeToTray")).Checked);
			Assert.IsFalse(((CheckBox)Field(form, "checkBoxAutorun")).Checked);
		}

		[Test]
		public void HiddenStartTicksOnTheUIThread()
		{
			// AlwaysOnTop 1, HideTaskbarButton 0, MinimizeToTray 1: the form starts hidden, and
			// TopMost stays false while it is hidden.
			SaveSettings(1, 0, 1);
			form = new Form1();
			Assert.IsFalse(form.Visible);
			Assert.IsFalse(form.TopMost);
			int tickThread = 0;
			((System.Timers.Timer)Field(form, "timerRefreshStatus")).Elapsed += delegate { tickThread = Thread.CurrentThread.ManagedThreadId; };
			Assert.IsTrue(PumpUntil(() => tickThread != 0));
			Assert.AreEqual(Thread.CurrentThread.ManagedThreadId, tickThread);
			Assert.IsFalse(form.Visible);
		}

		[Test]
		public void TrayShowHideFollowsTheSavedSettings()
		{
			// With no settings key, the form starts visible; the first show/hide click hides it
			// and creates the key.
			Registry.CurrentUser.DeleteSubKeyTree(SettingsKey);
			form = new Form1();
			MenuItem showHide = (MenuItem)Field(form, "menuItemShowHide");
			showHide.PerformClick();
			Assert.IsNotNull(Registry.CurrentUser.OpenSubKey(SettingsKey));
			Assert.IsFalse(form.Visible);

			// The settings are changed between clicks, so the second click must re-read them when
			// it shows the window.
			SaveSettings(1, 1, 0);
			showHide.PerformClick();
			Assert.IsTrue(form.Visible);
			Assert.AreEqual(FormWindowState.Normal, form.WindowState);
			Assert.IsTrue(form.TopMost);
			Assert.IsFalse(form.ShowInTaskbar);
		}

		[Test]
		public void HideButtonHidesUntilTheTrayShowsTheWindow()
		{
			form = new Form1();
			Click(form, "buttonHide_Click");
			Assert.IsFalse(form.Visible);
			((MenuItem)Field(form, "menuItemShowHide")).PerformClick();
			Assert.IsTrue(form.Visible);
		}

		[Test]
		public void QuitEndsTheMessageLoop()
		{
			Form quitForm = null;
			bool timedOut = false;
			// Ticks on this thread inside the loop that Main runs. The first tick clicks Quit; a
			// second tick arrives only if the loop is still running, and then it records a timeout
			// and ends the loop itself.
			System.Windows.Forms.Timer driver = new System.Windows.Forms.Timer();
			driver.Interval = 500;
			driver.Tick += delegate
			{
				if (quitForm != null)
				{
					timedOut = true;
					Application.ExitThread();
					return;
				}
				quitForm = Application.OpenForms[0];
				((MenuItem)Field(quitForm, "menuItemQuit")).PerformClick();
			};
			driver.Start();
			// Runs Main on this thread and blocks until its message loop ends.
			typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
			driver.Dispose();
			Assert.IsFalse(timedOut);
			Assert.IsTrue(quitForm.IsDisposed);
			((System.Timers.Timer)Field(quitForm, "timerRefreshStatus")).Stop();
		}

		[Test]
		public void AboutLinkShowsAWarningWhenTheUrlCannotBeOpened()
		{
			form = new Form1();
			Form box = null;
			System.Windows.Forms.Timer driver = new System.Windows.Forms.Timer();
			driver.Interval = 500;
			// Click blocks inside the modal box's loop; this tick finds the one open form other
			// than the main one and closes it, which lets Click return.
			driver.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open != form)
					{
						box = open;
					}
				}
				box.Close();
			};
			driver.Start();
			Click(form, "linkLabelHomepage_Click");
			driver.Dispose();
			// Error is the caption the warning box is expected to have.
			Assert.AreEqual("Error", box.Text);
		}
	}
}
