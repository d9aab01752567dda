/*
 * Wraps Win32 display calls to read screen size, DPI and scale, switch the display topology, and
 * enumerate and rearrange monitors. Each size property takes the screen device context, queries
 * GetDeviceCaps and releases it. GetAllScreen enumerates attached adapters and reads each one's
 * registry mode to build Screen objects. The primary-switching and positioning methods work on
 * that list, staging new positions with ChangeDisplaySettingsEx and then committing them. DEVMODE
 * and DISPLAY_DEVICE are marshalled by reference, so their field order and sizes mirror the native
 * layouts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using Point = System.Windows.Point;

namespace SolreVia
{
	public class ScreenHelper
	{
		/// <summary>
		/// GetDeviceCaps indexes. Some properties below pass the same values as literals, so 8, 10,
		/// 117 and 118 are HORZRES, VERTRES, DESKTOPVERTRES and DESKTOPHORZRES.
		/// </summary>
		private const int HORZRES = 8;

		private const int VERTRES = 10;

		private const int LOGPIXELSX = 88;

		private const int LOGPIXELSY = 90;

		private const int DESKTOPVERTRES = 117;

		private const int DESKTOPHORZRES = 118;

		/// <summary>
		/// SetScreenMode combines SDC_APPLY with exactly one topology bit to choose internal-only,
		/// clone or extend.
		/// </summary>
		private const uint SDC_APPLY = 128u;

		private const uint SDC_TOPOLOGY_INTERNAL = 1u;

		private const uint SDC_TOPOLOGY_CLONE = 2u;

		private const uint SDC_TOPOLOGY_EXTEND = 4u;

		public const int CCHDEVICENAME = 32;

		public const int CCHFORMNAME = 32;

		[DllImport("user32", EntryPoint = "GetDC")]
		private static extern IntPtr GetDC(IntPtr ptr);

		[DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
		private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		[DllImport("user32.dll", EntryPoint = "ReleaseDC")]
		private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

		[DllImport("user32.dll", EntryPoint = "SetDisplayConfig", CharSet = CharSet.Unicode)]
		private static extern long SetDisplayConfig
			(uint numPathArrayElements, IntPtr pathArray, uint numModeArrayElements, IntPtr modeArray, uint flags);

		[DllImport("USER32.DLL")]
		public static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

		/// <summary>
		/// The device name is marshalled as an ANSI string; callers pass DeviceName taken from
		/// DISPLAY_DEVICE.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int ChangeDisplaySettingsEx([MarshalAs(UnmanagedType.LPStr)] string lpszDeviceName, [In] ref DEVMODE lpDevMode, IntPtr hwnd, int dwFlags, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool EnumDisplayDevices(string lpDevice, int iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, int dwFlags);

		[DllImport("user32.dll")]
		public static extern int EnumDisplaySettings([MarshalAs(UnmanagedType.LPStr)] string deviceName, int modeNum, ref DEVMODE devMode);

		/// <summary>
		/// Snapshot of one monitor built by GetAllScreen. Size and position come from the registry
		/// display mode rather than the live mode, so Bounds reflects the saved settings.
		/// </summary>
		public class Screen
		{
			public DEVMODE DeviceMode { get; set; }

			public DISPLAY_DEVICE ScreenDevice { get; set; }

			public string DeviceName { get; set; }

			public bool IsPrimary { get; set; }

			public int ScreenWidth { get; set; }

			public int ScreenHeight { get; set; }

			public int XPosition { get; set; }

			public int YPosition { get; set; }

			public Rectangle Bounds => new Rectangle(XPosition, YPosition, ScreenWidth, ScreenHeight);
		}

		/// <summary>
		/// Passed by ref to the display APIs, so fields must keep this order and these widths;
		/// NewDevMode fills dmSize so the API knows which layout it receives.
		/// </summary>
		public struct DEVMODE
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmDeviceName;

			[MarshalAs(UnmanagedType.U2)] public ushort dmSpecVersion;

			[MarshalAs(UnmanagedType.U2)] public ushort dmDriverVersion;

			[MarshalAs(UnmanagedType.U2)] public ushort dmSize;

			[MarshalAs(UnmanagedType.U2)] public ushort dmDriverExtra;

			[MarshalAs(UnmanagedType.U4)] public DEVMODE_Flags dmFields;

			public POINTL dmPosition;

			[MarshalAs(UnmanagedType.U4)] public uint dmDisplayOrientation;

			[MarshalAs(UnmanagedType.U4)] public uint dmDisplayFixedOutput;

			[MarshalAs(UnmanagedType.I2)] public short dmColor;

			[MarshalAs(UnmanagedType.I2)] public short dmDuplex;

			[MarshalAs(UnmanagedType.I2)] public short dmYResolution;

			[MarshalAs(UnmanagedType.I2)] public short dmTTOption;

			[MarshalAs(UnmanagedType.I2)] public short dmCollate;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmFormName;

			[MarshalAs(UnmanagedType.U2)] public ushort dmLogPixels;

			[MarshalAs(UnmanagedType.U4)] public uint dmBitsPerPel;

			[MarshalAs(UnmanagedType.U4)] public uint dmPelsWidth;

			[MarshalAs(UnmanagedType.U4)] public uint dmPelsHeight;

			[MarshalAs(UnmanagedType.U4)] public uint dmDisplayFlags;

			[MarshalAs(UnmanagedType.U4)] public uint dmDisplayFrequency;

			[MarshalAs(UnmanagedType.U4)] public uint dmICMMethod;

			[MarshalAs(UnmanagedType.U4)] public uint dmICMIntent;

			[MarshalAs(UnmanagedType.U4)] public uint dmMediaType;

			[MarshalAs(UnmanagedType.U4)] public uint dmDitherType;

			[MarshalAs(UnmanagedType.U4)] public uint dmReserved1;

			[MarshalAs(UnmanagedType.U4)] public uint dmReserved2;

			[MarshalAs(UnmanagedType.U4)] public uint dmPanningWidth;

			[MarshalAs(UnmanagedType.U4)] public uint dmPanningHeight;
		}

		/// <summary>
		/// Only the bits set in dmFields tell ChangeDisplaySettingsEx which DEVMODE members to
		/// apply; the move helpers set just DM_POSITION.
		/// </summary>
		public enum DEVMODE_Flags
		{
			DM_BITSPERPEL = 262144,
			DM_DISPLAYFLAGS = 2097152,
			DM_DISPLAYFREQUENCY = 4194304,
			DM_PELSHEIGHT = 1048576,
			DM_PELSWIDTH = 524288,
			DM_POSITION = 32
		}

		public enum DEVMODE_SETTINGS
		{
			ENUM_CURRENT_SETTINGS = -1,
			ENUM_REGISTRY_SETTINGS = -2
		}

		public struct DISPLAY_DEVICE
		{
			/// <summary>
			/// GetAllScreen sets cb to the marshalled size before each EnumDisplayDevices call.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)] public int cb;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string DeviceName;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string DeviceString;

			[MarshalAs(UnmanagedType.U4)] public DisplayDeviceStateFlags StateFlags;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string DeviceID;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string DeviceKey;
		}

		public enum DeviceFlags
		{
			CDS_FULLSCREEN = 4,
			CDS_GLOBAL = 8,
			CDS_NORESET = 268435456,
			CDS_RESET = 1073741824,
			CDS_SET_PRIMARY = 16,
			CDS_TEST = 2,
			CDS_UPDATEREGISTRY = 1,
			CDS_VIDEOPARAMETERS = 32
		}

		[Flags]
		public enum DisplayDeviceStateFlags
		{
			AttachedToDesktop = 1,
			MultiDriver = 2,
			PrimaryDevice = 4,
			MirroringDriver = 8,
			VGACompatible = 16,
			Removable = 32,
			ModesPruned = 134217728,
			Remote = 67108864,
			Disconnect = 33554432
		}

		public enum DisplaySetting_Results
		{
			DISP_CHANGE_BADFLAGS = -4,
			DISP_CHANGE_BADMODE = -2,
			DISP_CHANGE_BADPARAM = -5,
			DISP_CHANGE_FAILED = -1,
			DISP_CHANGE_NOTUPDATED = -3,
			DISP_CHANGE_RESTART = 1,
			DISP_CHANGE_SUCCESSFUL = 0
		}

		public enum Display_Device_Stateflags
		{
			DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 1,
			DISPLAY_DEVICE_MIRRORING_DRIVER = 8,
			DISPLAY_DEVICE_MODESPRUNED = 134217728,
			DISPLAY_DEVICE_MULTI_DRIVER = 2,
			DISPLAY_DEVICE_PRIMARY_DEVICE = 4,
			DISPLAY_DEVICE_VGA_COMPATIBLE = 16
		}

		public struct POINTL
		{
			[MarshalAs(UnmanagedType.I4)] public int x;

			[MarshalAs(UnmanagedType.I4)] public int y;
		}
		
		//真实大小的全屏界面大小
		public static Size RealFullScreenArea
		{
			get
			{
				// Divides the HORZRES/VERTRES size by the DPI ratio to 96, e.g. 1920 wide at 144
				// DPI gives 1920 / 1.5 = 1280; the int cast drops any fraction.
				System.Drawing.Size returnSize = new Size();
				var realSize = WorkingArea;
				returnSize.Width = (int)(realSize.Width / (DpiX / 96f));
				returnSize.Height = (int)(realSize.Height / (DpiY / 96f));
				return returnSize;
			}
		}

		//系统缩放比例下的界面大小
		public static Size WorkingArea
		{
			get
			{
				IntPtr hdc = GetDC(IntPtr.Zero);
				System.Drawing.Size size = new Size();
				size.Width = GetDeviceCaps(hdc, 8);
				size.Height = GetDeviceCaps(hdc, 10);
				ReleaseDC(IntPtr.Zero, hdc);
				return size;
			}
		}

		public static int DpiX
		{
			get
			{
				// Returns the LOGPIXELSX value; RealFullScreenArea treats 96 as a ratio of 1.
				var intptr = GetDC(IntPtr.Zero);
				int dotspcm = GetDeviceCaps(intptr, LOGPIXELSX);
				ReleaseDC(IntPtr.Zero, intptr);
				return dotspcm;
			}
		}

		public static int DpiY
		{
			get
			{
				var intptr = GetDC(IntPtr.Zero);
				int dotspcm = GetDeviceCaps(intptr, LOGPIXELSY);
				ReleaseDC(IntPtr.Zero, intptr);
				return dotspcm;
			}
		}

		//真实设备的分辨率大小
		public static System.Drawing.Size DESKTOP //桌面大小
		{
			get
			{
				IntPtr hdc = GetDC(IntPtr.Zero);
				System.Drawing.Size size = new System.Drawing.Size();
				size.Width = GetDeviceCaps(hdc, 118);
				size.Height = GetDeviceCaps(hdc, 117);
				ReleaseDC(IntPtr.Zero, hdc);
				return size;
			}
		}

		//获取屏幕宽度缩放比例
		public static float ScaleX
		{
			get
			{
				IntPtr hdc = GetDC(IntPtr.Zero);
				var x1 = GetDeviceCaps(hdc, 118);
				var x2 = GetDeviceCaps(hdc, 8);
				// Ratio of physical desktop width to HORZRES width, e.g. 3840 / 2560 = 1.5; the
				// float cast keeps the fraction that integer division would drop.
				float x = (float) GetDeviceCaps(hdc, 118) / GetDeviceCaps(hdc, 8);
				ReleaseDC(IntPtr.Zero, hdc);
				return x;
			}
		}

		//获取屏幕高度的缩放比例
		public static float ScaleY
		{
			get
			{
				IntPtr hdc = GetDC(IntPtr.Zero);
				// Same ratio for height, e.g. 2160 / 1440 = 1.5.
				float y = (float) GetDeviceCaps(hdc, 117) / GetDeviceCaps(hdc, 10);
				ReleaseDC(IntPtr.Zero, hdc);
				return y;
			}
		}

		private static bool SetScreen(uint displayModel)
		{
			// Passing no path or mode arrays asks SetDisplayConfig to apply the topology named by
			// the flag; any nonzero result is reported as false.
			var r = SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, SDC_APPLY | displayModel);
			return (int)r == 0; // DISP_CHANGE_SUCCESSFUL
		}

		//设置屏幕模式
		public static bool SetScreenMode(int type)
		{
			uint o;
			// 0 keeps only the internal display, 1 clones and 2 extends; any other value falls
			// back to internal.
			switch (type)
			{
				case 0:
					o = SDC_APPLY | SDC_TOPOLOGY_INTERNAL;
					break;
				case 1:
					o = SDC_APPLY | SDC_TOPOLOGY_CLONE;
					break;
				case 2:
					o = SDC_APPLY | SDC_TOPOLOGY_EXTEND;
					break;
				default:
					o = SDC_APPLY | SDC_TOPOLOGY_INTERNAL;
					break;
			}

			var r = SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, o);
			return (int)r == 0; // DISP_CHANGE_SUCCESSFUL
		}

		public static List<Screen> GetAllScreen()
		{
			List<DISPLAY_DEVICE> devices = new List<DISPLAY_DEVICE>();

			bool ok = false;
			int n = 0;

			// Walks adapter indices from 0 until EnumDisplayDevices returns false or throws. Only
			// devices flagged AttachedToDesktop are kept, so inactive adapters are skipped.
			while (!ok)
			{
				try
				{
					// 初始化DISPLAY_DEVICE结构
					DISPLAY_DEVICE device = new DISPLAY_DEVICE();
					device.cb = Marshal.SizeOf(typeof(DISPLAY_DEVICE));

					ok = !EnumDisplayDevices(null, n, ref device, 0);

					if ((device.StateFlags & DisplayDeviceStateFlags.AttachedToDesktop) == DisplayDeviceStateFlags.AttachedToDesktop)
						devices.Add(device);
				}
				catch (Exception ex)
				{
					ok = true;
				}

				n++;
			}

			List<Screen> screens = new List<Screen>();
			devices.ForEach(d =>
			{
				var mode = NewDevMode();
				// ENUM_REGISTRY_SETTINGS reads the saved mode rather than the current one.
				EnumDisplaySettings(d.DeviceName, (int)DEVMODE_SETTINGS.ENUM_REGISTRY_SETTINGS, ref mode);
				screens.Add(new Screen
				{
					DeviceMode = mode,
					ScreenDevice = d,
					DeviceName = d.DeviceName,
					IsPrimary = (d.StateFlags & DisplayDeviceStateFlags.PrimaryDevice) == DisplayDeviceStateFlags.PrimaryDevice,
					ScreenWidth = (int)mode.dmPelsWidth,
					ScreenHeight = (int)mode.dmPelsHeight,
					XPosition = mode.dmPosition.x,
					YPosition = mode.dmPosition.y
				});
			});
			return screens;
		}

		public static void SetPrimaryScreen(string deviceName)
		{
			var devices = GetAllScreen();
			var oldPrimary = GetPrimaryScreen(devices);

			// Nothing changes when the requested device is already primary. The target comes from
			// a fresh enumeration and is null if no attached device has that name.
			if (oldPrimary.ScreenDevice.DeviceName == deviceName) return;

			var newPrimary = GetScreen(deviceName);
			SwitchPrimaryScreen(newPrimary, oldPrimary);
		}

		public static Screen GetPrimaryScreen(List<Screen> devices)
		{
			foreach (Screen d in devices)
			{
				// Returns the first screen flagged PrimaryDevice, or null if none is.
				if ((d.ScreenDevice.StateFlags & DisplayDeviceStateFlags.PrimaryDevice) == DisplayDeviceStateFlags.PrimaryDevice)
				{
					return d;
				}
			}

			return null;
		}

		public static List<Screen> GetUnPrimaryScreen(List<Screen> devices)
		{
			List<Screen> returnList = new List<Screen>();
			foreach (Screen d in devices)
			{
				// Keeps enumeration order, so callers that take index 0 get the first attached
				// non-primary adapter.
				if ((d.ScreenDevice.StateFlags & DisplayDeviceStateFlags.PrimaryDevice) != DisplayDeviceStateFlags.PrimaryDevice)
				{
					returnList.Add(d);
				}
			}

			return returnList;
		}

		public static Screen GetScreen(string deviceName)
		{
			return GetAllScreen().Where(p => p.ScreenDevice.DeviceName == deviceName).FirstOrDefault();
		}

		private static void SwitchPrimaryScreen(Screen newPrimary, Screen oldPrimary)
		{
			// Order matters here. Both moves use CDS_NORESET, so they are only written to the
			// registry, and CommitChange then applies them. For example, if the new primary is
			// 1920 wide, the old one is placed at (1920, 0) and the new one at (0, 0).
			MoveOldPrimary(newPrimary, oldPrimary);
			MoveNewPrimary(newPrimary, oldPrimary);
			CommitChange(newPrimary, oldPrimary);
		}

		private static void MoveOldPrimary(Screen newPrimary, Screen oldPrimary)
		{
			var mode = NewDevMode();
			mode.dmFields = DEVMODE_Flags.DM_POSITION;
			mode.dmPosition.x = (int)newPrimary.DeviceMode.dmPelsWidth;
			mode.dmPosition.y = 0;
			const int flags = ((int)DeviceFlags.CDS_UPDATEREGISTRY | (int)DeviceFlags.CDS_NORESET);
			ChangeDisplaySettingsEx(oldPrimary.ScreenDevice.DeviceName, ref mode, IntPtr.Zero, flags, IntPtr.Zero);
		}

		private static void MoveNewPrimary(Screen newPrimary, Screen oldPrimary)
		{
			var mode = NewDevMode();
			mode.dmFields = DEVMODE_Flags.DM_POSITION;
			mode.dmPosition.x = 0;
			mode.dmPosition.y = 0;
			// CDS_SET_PRIMARY at position (0, 0) makes this device the primary, whose origin is
			// the desktop origin.
			const int flags = ((int)DeviceFlags.CDS_UPDATEREGISTRY | (int)DeviceFlags.CDS_NORESET | (int)DeviceFlags.CDS_SET_PRIMARY);
			ChangeDisplaySettingsEx(newPrimary.ScreenDevice.DeviceName, ref mode, IntPtr.Zero, flags, IntPtr.Zero);
		}

		private static void CommitChange(Screen newPrimary, Screen oldPrimary)
		{
			// No dmFields bits are set, so these calls pass no new values of their own; the
			// literal 1 equals CDS_UPDATEREGISTRY.
			var mode = NewDevMode();
			// Commit the change to the old primary
			ChangeDisplaySettingsEx(oldPrimary.ScreenDevice.DeviceName, ref mode, IntPtr.Zero, 1, IntPtr.Zero);

			// Commit the change to the new primary
			var mode2 = NewDevMode();
			const int flags = ((int)DeviceFlags.CDS_SET_PRIMARY | (int)DeviceFlags.CDS_UPDATEREGISTRY);
			ChangeDisplaySettingsEx(newPrimary.ScreenDevice.DeviceName, ref mode2, IntPtr.Zero, flags, IntPtr.Zero); // 主屏
		}

		public static void SetPrimaryScreenLeft()
		{
			var devices = GetAllScreen();
			var oldPrimary = GetPrimaryScreen(devices);
			var unPrimaryDevices = GetUnPrimaryScreen(devices);
			Screen newPrimary = null;
			if (unPrimaryDevices.Count > 0)
			{
				newPrimary = unPrimaryDevices[0];
			}

			// The current primary is passed as newPrimary, so the first non-primary screen goes to
			// x = current primary width and the current primary is set again as primary at (0, 0).
			// With no primary or no second attached screen, nothing happens.
			if (oldPrimary != null && newPrimary != null)
			{
				MoveOldPrimary(oldPrimary, newPrimary);
				MoveNewPrimary(oldPrimary, newPrimary);
				CommitChange(oldPrimary, newPrimary);
			}
		}

		public static void SetUnPrimaryScreenRight()
		{
			var devices = GetAllScreen();
			var oldPrimary = GetPrimaryScreen(devices);
			var unPrimaryDevices = GetUnPrimaryScreen(devices);
			Screen newPrimary = null;
			if (unPrimaryDevices.Count > 0)
			{
				newPrimary = unPrimaryDevices[0];
			}

			if (oldPrimary != null && newPrimary != null)
			{
				// Written without CDS_NORESET, so the new position is saved and applied in this
				// single call; e.g. a 1920-wide primary puts the first secondary screen at (1920,
				// 0).
				var mode = NewDevMode();
				mode.dmFields = DEVMODE_Flags.DM_POSITION;
				mode.dmPosition.x = (int)oldPrimary.DeviceMode.dmPelsWidth;
				mode.dmPosition.y = 0;
				const int flags = ((int)DeviceFlags.CDS_UPDATEREGISTRY);
				ChangeDisplaySettingsEx(newPrimary.ScreenDevice.DeviceName, ref mode, IntPtr.Zero, flags, IntPtr.Zero);
			}
		}


		private static DEVMODE NewDevMode()
		{
			// Names start as 31 null characters, which fit within the 32-character fixed buffers.
			// dmSize is set to the marshalled size so the display APIs accept the struct.
			var m = new DEVMODE()
			{
				dmDeviceName = new String(new char[31]),
				dmFormName = new String(new char[31])
			};

			m.dmSize = (ushort)Marshal.SizeOf<DEVMODE>(m);
			return m;
		}
	}
}
