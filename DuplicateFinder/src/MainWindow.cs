/*
 * Sets up the main duplicate-finder window according to the licence status it is given. It starts
 * background threads for the update check and, when needed, the startup licence check, and it
 * turns folder paths passed in into entries at the top of the include-directory list. Both
 * constructors create a progress control, give it to a new finder whose HasStopped event is wired
 * through the _finder setter, and then enable the UI and build the wizard manager. A native window
 * hook limits the maximized size to the monitor's work area. An expired licence records an expiry
 * time in settings and can show a modal expiry screen that leads to the registration view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DuplicateFinder.AppSettings;
using Settings = DuplicateFinder.AppSettings.Settings;
using DuplicateFinder.Core;
using DuplicateFinder.Extension;
using DuplicateFinder.UserControls;
using ProgressBar;
using ListView = System.Windows.Controls.ListView;
using TextBox = System.Windows.Controls.TextBox;
using TransactionWriter = DuplicateFinder.Core.TransactionWriter;

namespace DuplicateFinder
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Static so other code can reach it without a window reference; the first constructor sets
		/// it to a handler that cleans up a path argument, adds it to lstIncludeDir and brings the
		/// window back from minimized.
		/// </summary>
		internal static MainWindow.ProcessArgDelegate ProcessArg;

		private Loading loading;

		private Progrss pgb;

		public bool LicencedExpire;

		/// <summary>
		/// Written again on every read of TRAIL_LIMIT_IN_GROUP, so it only holds the last value
		/// that was read.
		/// </summary>
		private int _TRAIL_LIMIT_IN_GROUP;

		public bool IsCloudLoaded;

		public int FileScanMode;

		public int SelectedFileGroupCount;

		public long WastedSpaceInBytes;

		private UIWindowState currentWinState;

		public string ItuneFilePath;

		private TransactionWriter _tWriter;

		private TransactionWriter _cloudWriter;

		private bool IsItunesAvailable;

		private cDuplicateFinder finder;

		public bool IsCloudScanStoped;

		public int CloudScanMode = 2;

		public string TransactionId = string.Empty;

		public ObservableCollection<DuplicateFilesList> lstCollection;

		public ObservableCollection<DuplicateFilesList> lstCloudCollection;

		public ObservableCollection<TransactionWriter> lstTransactions;

		private FileGroup _fileGroupFilter;

		private ActionSet _UserAction;

		private bool _computing;

		private GridViewColumnHeader listViewSortCol;

		private SortAdorner listViewSortAdorner;

		public int MINWIDTH;

		public int MAXWIDTH;

		private int TotalFileScan;

		public WizardManager wzManger;

		private string _oldMinIgnoreValue;

		private string _oldMaxIgnoreValue;

		private List<string> IncludeExt;

		private List<string> ExcludeExt;

		public delegate void ProcessArgDelegate(string arg);

		/// <summary>
		/// Reads the "GroupHistory" registry value on each access and subtracts it from 10, so a
		/// stored value of 3 gives 7.
		/// </summary>
		public long TRAIL_LIMIT_IN_GROUP
		{
			get
			{
				_TRAIL_LIMIT_IN_GROUP = 10 - Convert.ToInt32(RegistryHelper.GetRegistryKeyValue("GroupHistory"));
				long trail_LIMIT_IN_GROUP = _TRAIL_LIMIT_IN_GROUP;
				return trail_LIMIT_IN_GROUP;
			}
		}

		public TransactionWriter TWriter
		{
			get
			{
				return _tWriter;
			}
			set
			{
				_tWriter = value;
			}
		}

		public TransactionWriter CloudWriter
		{
			get
			{
				return _cloudWriter;
			}
			set
			{
				_cloudWriter = value;
			}
		}

		/// <summary>
		/// Unsubscribes from the old finder before subscribing to the new one, so replacing the
		/// finder never leaves a stale or doubled HasStopped handler.
		/// </summary>
		private cDuplicateFinder _finder
		{
			get
			{
				return finder;
			}
			set
			{
				if (finder != null)
				{
					finder.HasStopped -= _finder_HasStopped;
				}
				finder = value;
				if (finder != null)
				{
					finder.HasStopped += _finder_HasStopped;
				}
			}
		}

		public FileGroup FileGroupFilter
		{
			get
			{
				return _fileGroupFilter;
			}
			set
			{
				_fileGroupFilter = value;
			}
		}

		public ActionSet UserAction
		{
			get
			{
				return _UserAction;
			}
			set
			{
				_UserAction = value;
			}
		}

		public event BeginComputingEventHandler BeginComputing;

		public event EndComputingEventHandler EndComputing;

		public MainWindow(AppStatus appStatus)
		{
			// Removes the start argument from the application resources once the window is
			// initialized, so it is not handled a second time. InitializeComponent raises
			// Initialized, so the handler is added before it.
			this.Initialized += delegate
			{
				Application.Current.Resources.Remove(WpfSingleInstance.StartArgKey);
			};
		    this.InitializeComponent();
			Uri uri = null;
			if (Functions.IsWindowsXP() || Functions.IsWindowsVista())
			{
				uri = new Uri(string.Format("{0}\\CloneFileChecker.png", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
			}
			else
			{
				uri = new Uri(string.Format("{0}\\CloneFileChecker.ico", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
			}
			// The update check runs off the UI thread so a slow network does not hold up window
			// creation.
			Thread updateThread = new Thread(new ParameterizedThreadStart(PerformInternetCheck));
			updateThread.Start();
			win.Loaded += win_Loaded;
			win.SourceInitialized += win_SourceInitialized;
			// Replaces any earlier handler, because it is assigned with = rather than +=.
			ProcessArg = delegate(string arg)
			{
				// An argument such as D:" is cut to its first two characters plus a backslash,
				// giving D:\.
				if (arg.Trim() != string.Empty && arg.Contains(":\""))
				{
					arg = arg.Substring(0, 2) + "\\";
				}
				// For "::" arguments that contain a backslash, the last segment is taken as a
				// library name under AppData's Libraries folder. Otherwise the path becomes the
				// drive root of the system folder's parent, for example C:\Windows\System32
				// becomes C:\Windows and then C:\.
				if (arg.Contains("::"))
				{
					if (arg.Split('\\').Count() > 1)
					{
						arg = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Libraries\\" + arg.Split('\\').Last();
					}
					else
					{
						arg = Path.GetPathRoot(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).FullName);
					}
				}
				if (arg.Trim() != string.Empty)
				{
					ListBoxItem listBoxItem = new ListBoxItem();
					listBoxItem.Content = arg;
					// Only new paths are added; each one goes to the top of the list and becomes
					// the selection.
					if (lstIncludeDir == null || !Functions.ISItemExist(lstIncludeDir, listBoxItem.Content.ToString()))
					{
						lstIncludeDir.Items.Insert(0, listBoxItem);
						lstIncludeDir.SelectedIndex = 0;
					}
				}
				DisableUI(false);
				EnableUI();
				if (WindowState == WindowState.Minimized)
				{
					WindowState = WindowState.Normal;
				}
			};
			// Online verification runs only for an app that is not registered but is locally
			// registered, and only when a connection exists. StartWork runs on its own thread.
			if (!AppManager.IsAppRegistered() && AppManager.IsAppLocalRegistered() && Functions.CheckForInternetConnection())
			{
				Thread thread = new Thread(StartWork);
				thread.Start();
			}
			// All three branches make the same progress, finder, column-drag and cloud-stop setup;
			// only the expired branch adds the expiry handling.
			if (appStatus == AppStatus.LocalRegistered || appStatus == AppStatus.Trail || appStatus == AppStatus.EndTrail)
			{
				pgb = new Progrss();
				pgb.StopEventHandler += pgb_StopEventHandler;
				_finder = new cDuplicateFinder();
				_finder.ProgressBarText = pgb;
				lvFiles.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), handledEventsToo: true);
				DisableUI(isEnabled: false);
				CloudDuplicateCleaner.HasStopped += DriveManager_HasStopped;
			}
			else if (appStatus == AppStatus.LicenceseExpired)
			{
				// The first expired start stamps the current time, so later starts measure from
				// that moment.
				if (Settings.Default.ExpireDate == DateTime.MinValue)
				{
					Settings.Default.ExpireDate = DateTime.Now;
					Settings.Default.Save();
				}
				// The expiry screen appears only within 1440 minutes (24 hours) of the stamp;
				// after that, startup skips it.
				if ((DateTime.Now - Settings.Default.ExpireDate).TotalMinutes < 1440.0)
				{
					Settings.Default.SoftwareExpired = true;
					Settings.Default.Save();
					expireSoftwareScreen();
				}
				pgb = new Progrss();
				pgb.StopEventHandler += pgb_StopEventHandler;
				_finder = new cDuplicateFinder();
				_finder.ProgressBarText = pgb;
				lvFiles.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), handledEventsToo: true);
				DisableUI(isEnabled: false);
				CloudDuplicateCleaner.HasStopped += DriveManager_HasStopped;
			}
			else
			{
				pgb = new Progrss();
				pgb.StopEventHandler += pgb_StopEventHandler;
				_finder = new cDuplicateFinder();
				_finder.ProgressBarText = pgb;
				lvFiles.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), handledEventsToo: true);
				DisableUI(isEnabled: false);
				CloudDuplicateCleaner.HasStopped += DriveManager_HasStopped;
			}
			EnableUI();
			wzManger = new WizardManager(modalPresenter, pnlModelContent);
			wzManger.OnProcess += wzManger_OnProcess;
			// Makes this instance the application's main window so that code using
			// Application.Current.MainWindow finds it.
			Application.Current.MainWindow = this;
			SetCloudTabText();
		}

		/// <summary>
		/// Swaps the modal panel's content for the expiry screen; its register action is sent on to
		/// Purchaselink_Click, which opens the registration view.
		/// </summary>
		private void expireSoftwareScreen()
		{
			pnlModelContent.Children.Clear();
			SoftwareExpiredScreen softwareExpiredScreen = new SoftwareExpiredScreen(modalPresenter);
			pnlModelContent.Children.Add(softwareExpiredScreen);
			softwareExpiredScreen.RegisterActionEventHandler += ExpiryScreen_Click;
			modalPresenter.ShowModalContent();
		}

		private void ExpiryScreen_Click(object sender, RoutedEventArgs e)
		{
			Purchaselink_Click(sender, e);
		}

		/// <summary>
		/// Follows the first constructor, but it also sets the window icon and adds folderpath to
		/// the include list at once. Its locally registered/trial branch passes true to DisableUI.
		/// </summary>
		public MainWindow(AppStatus appStatus, string folderpath)
		{
			this.Initialized += delegate
			{
				Application.Current.Resources.Remove(WpfSingleInstance.StartArgKey);
			};
		    this.InitializeComponent();
			Uri icon = null;
			if (Functions.IsWindowsXP() || Functions.IsWindowsVista())
			{
				icon = new Uri(string.Format("{0}\\CloneFileChecker.png", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
			}
			else
			{
				icon = new Uri(string.Format("{0}\\CloneFileChecker.ico", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
			}
			base.Icon = BitmapFrame.Create(icon);
			Thread updateThread = new Thread(new ParameterizedThreadStart(PerformInternetCheck));
			updateThread.Start();
			// Adding an empty delegate makes ProcessArg non-null, so calling it later cannot throw
			// a null reference even when no handler was set.
			ProcessArg += delegate
			{
			};
			win.Loaded += win_Loaded;
			win.SourceInitialized += win_SourceInitialized;
			ListBoxItem listBoxItem = new ListBoxItem();
			// Uses the same path cleanup as the ProcessArg handler, but without its empty check,
			// so an empty path still becomes a list item.
			if (folderpath.Contains(":\""))
			{
				folderpath = folderpath.Substring(0, 2) + "\\";
			}
			if (folderpath.Contains("::"))
			{
				if (folderpath.Split('\\').Count() > 1)
				{
					folderpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Libraries\\" + folderpath.Split('\\').Last();
				}
				else
				{
					folderpath = Path.GetPathRoot(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).FullName);
				}
			}
			listBoxItem.Content = folderpath;
			if (lstIncludeDir == null || !Functions.ISItemExist(lstIncludeDir, listBoxItem.Content.ToString()))
			{
				lstIncludeDir.Items.Insert(0, listBoxItem);
				lstIncludeDir.SelectedIndex = 0;
			}
			if (!AppManager.IsAppRegistered() && AppManager.IsAppLocalRegistered() && Functions.CheckForInternetConnection())
			{
				Thread thread = new Thread(StartWork);
				thread.Start();
			}
			if (appStatus == AppStatus.LocalRegistered || appStatus == AppStatus.Trail || appStatus == AppStatus.EndTrail)
			{
				pgb = new Progrss();
				pgb.StopEventHandler += pgb_StopEventHandler;
				_finder = new cDuplicateFinder();
				_finder.ProgressBarText = pgb;
				lvFiles.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), handledEventsToo: true);
				DisableUI(isEnabled: true);
				CloudDuplicateCleaner.HasStopped += DriveManager_HasStopped;
			}
			else if (appStatus == AppStatus.LicenceseExpired)
			{
				if (Settings.Default.ExpireDate == DateTime.MinValue)
				{
					Settings.Default.ExpireDate = DateTime.Now;
					Settings.Default.Save();
				}
				if ((DateTime.Now - Settings.Default.ExpireDate).TotalMinutes < 1440.0)
				{
					Settings.Default.SoftwareExpired = true;
					Settings.Default.Save();
					expireSoftwareScreen();
				}
				pgb = new Progrss();
				pgb.StopEventHandler += pgb_StopEventHandler;
				_finder = new cDuplicateFinder();
				_finder.ProgressBarText = pgb;
				lvFiles.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), handledEventsToo: true);
				DisableUI(isEnabled: false);
				CloudDuplicateCleaner.HasStopped += DriveManager_HasStopped;
			}
			else
			{
				pgb = new Progrss();
				pgb.StopEventHandler += pgb_StopEventHandler;
				_finder = new cDuplicateFinder();
				_finder.ProgressBarText = pgb;
				lvFiles.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), handledEventsToo: true);
				DisableUI(isEnabled: false);
				CloudDuplicateCleaner.HasStopped += DriveManager_HasStopped;
			}
			EnableUI();
			wzManger = new WizardManager(modalPresenter, pnlModelContent);
			wzManger.OnProcess += wzManger_OnProcess;
			Application.Current.MainWindow = this;
		}

		/// <summary>
		/// Runs on a worker thread. It returns at once when there is no connection; otherwise it
		/// starts the updater with the configured update path, or with the built-in address when
		/// that setting is empty.
		/// </summary>
		private void PerformInternetCheck(object obj)
		{
			if (!Functions.CheckForInternetConnection())
			{
				return;
			}
			if (string.IsNullOrEmpty(Settings.Default.UpdatePath))
			{
				AppUpdater.Core.AutoUpdater.Start("https://www.product-site.example/Update/CloneFilesCheckerInfo.xml");
			}
			else
			{
				AppUpdater.Core.AutoUpdater.Start(Settings.Default.UpdatePath);
			}
		}

		/// <summary>
		/// Opens the window maximized and shows the restore button in place of the maximize button.
		/// tabMain is sized to the modal presenter less 2 in width and 28 in height.
		/// </summary>
		private void win_Loaded(object sender, RoutedEventArgs e)
		{
			win.WindowState = WindowState.Maximized;
			currentWinState = UIWindowState.Maximized;
			ChkfullPriview.IsChecked = false;
			ChkShowImagePriview.Visibility = Visibility.Visible;
			btnMaximize.Visibility = Visibility.Hidden;
			btnRestoreDown.Visibility = Visibility.Visible;
			tabMain.Width = modalPresenter.ActualWidth - 2.0;
			tabMain.Height = modalPresenter.ActualHeight - 28.0;
		}

		[DllImport("user32")]
		internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

		[DllImport("shell32.dll")]
		private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, ref IntPtr ppszPath);

		[DllImport("User32")]
		internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

		/// <summary>
		/// Rewrites the MINMAXINFO that lParam points to, so a maximized window fills the work area
		/// of the monitor it is on. For a 1920x1080 monitor with a 40-pixel bar at the bottom, the
		/// work area is 0,0-1920,1040, which gives position (0,0) and size 1920x1040. When no
		/// monitor is found, the structure is written back unchanged.
		/// </summary>
		private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
		{
			MINMAXINFO minMaxInfo = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
			int flags = 2;
			IntPtr monitor = MonitorFromWindow(hwnd, flags);
			if (monitor != IntPtr.Zero)
			{
				MONITORINFO monitorInfo = new MONITORINFO();
				GetMonitorInfo(monitor, monitorInfo);
				RECT rcWork = monitorInfo.rcWork;
				RECT rcMonitor = monitorInfo.rcMonitor;
				minMaxInfo.ptMaxPosition.x = Math.Abs(rcWork.left - rcMonitor.left);
				minMaxInfo.ptMaxPosition.y = Math.Abs(rcWork.top - rcMonitor.top);
				minMaxInfo.ptMaxSize.x = Math.Abs(rcWork.right - rcWork.left);
				minMaxInfo.ptMaxSize.y = Math.Abs(rcWork.bottom - rcWork.top);
			}
			Marshal.StructureToPtr(minMaxInfo, lParam, fDeleteOld: true);
		}

		/// <summary>
		/// Message 36 goes to WmGetMinMaxInfo and is marked handled so the values written there are
		/// used. Every other message is left unhandled and takes its normal path.
		/// </summary>
		private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == 36)
			{
				WmGetMinMaxInfo(hwnd, lParam);
				handled = true;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// The hook can only be attached after the native handle exists, which is why it is added
		/// in SourceInitialized and not in the constructor.
		/// </summary>
		private void win_SourceInitialized(object sender, EventArgs e)
		{
			HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WindowProc);
		}

		/// <summary>
		/// Closes any modal content, then opens the configured purchase path, or the built-in page
		/// when that setting is empty. The event is marked handled so it goes no further.
		/// </summary>
		private void btnPurchase_Click(object sender, RoutedEventArgs e)
		{
			modalPresenter.HideModalContent();
			if (string.IsNullOrEmpty(Settings.Default.PurchasePath))
			{
				Process.Start(new ProcessStartInfo("https://www.product-site.example/Register.php"));
			}
			else
			{
				Process.Start(new ProcessStartInfo(Settings.Default.PurchasePath));
			}
			e.Handled = true;
		}

		/// <summary>
		/// Replaces the modal content with a new RegisterView and wires its close, register and buy
		/// actions before showing it.
		/// </summary>
		private void Purchaselink_Click(object sender, RoutedEventArgs e)
		{
			modalPresenter.HideModalContent();
			pnlModelContent.Children.Clear();
			RegisterView registerView = new RegisterView();
			pnlModelContent.Children.Add(registerView);
			registerView.btnClose.Click += btnActionWizardClose_Click;
			registerView.RegisterActionEventHandler += regView_RegisterActionEventHandler;
			registerView.btnbuy.Click += btnbuy_Click;
			modalPresenter.ShowModalContent();
		}

		/// <summary>
		/// The verification call blocks this worker thread, and the results are then applied on the
		/// UI thread through the Dispatcher. A failed check shows the message and ends the process
		/// when OK is pressed. A trial status disables both registration fields and sets them to
		/// "none".
		/// </summary>
		private void StartWork()
		{
			AppManagerResponse appManagerResponse = AppManager.VerifyOnStartUp();
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
			{
				if (!appManagerResponse.Success)
				{
					if (CustomMessageBox.Show(appManagerResponse.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
					{
						Environment.Exit(0);
					}
				}
				else if (appManagerResponse.Status == AppStatus.Trail)
				{
					CustomMessageBox.Show("you email and serial key pair is invalid! please register with valid email and serial key.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					txtRegEmail.IsEnabled = false;
					txtRegEmail.BorderThickness = new Thickness(1.0);
					txtRegEmail.Text = "none";
					txtRegKey.IsEnabled = false;
					txtRegKey.BorderThickness = new Thickness(1.0);
					txtRegKey.Text = "none";
				}
			}));
		}

		/// <summary>
		/// Leaves the user on the About tab with Home, History, Settings and Help disabled.
		/// </summary>
		private void EnableOnlyAboutTab()
		{
			About.IsSelected = true;
			Home.IsEnabled = false;
			History.IsEnabled = false;
			btnSettings.IsEnabled = false;
			btnHelp.IsEnabled = false;
		}
	}
}
