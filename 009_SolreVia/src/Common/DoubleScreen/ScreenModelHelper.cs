/*
 * Wraps the Windows display-configuration API to read the current display topology and to switch
 * between clone and extend. GetCurrentMode sizes buffers with GetDisplayConfigBufferSizes, fills
 * them with QueryDisplayConfig and returns the topology the query reports. SetDisplayModel applies
 * a topology through SetDisplayConfig with no path or mode arrays. The structures and enums mirror
 * the native DISPLAYCONFIG types, so field order, sizes and values must match the native layout
 * for marshaling to work.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace SolreVia.Common.DoubleScreen
{
    static class ScreenModelHelper
    {
        /// <summary>
        /// SDC_APPLY; OR-ed with a topology value, e.g. Extend gives 0x80 | 0x4 = 0x84, it tells
        /// SetDisplayConfig to apply that topology from the stored database.
        /// </summary>
        private const uint SDC_APPLY = 0x00000080;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern long SetDisplayConfig(uint numPathArrayElements, IntPtr pathArray, uint numModeArrayElements, IntPtr modeArray, uint flags);

        #region Classes, structures and enums

        /// <summary>
        /// QDC_* flags; DatabaseCurrent is the only one for which QueryDisplayConfig reports a
        /// topology id.
        /// </summary>
        [Flags]
        public enum QueryDisplayFlags : uint
        {
            Zero = 0x00000000,
            AllPaths = 0x00000001,
            OnlyActivePaths = 0x00000002,
            DatabaseCurrent = 0x00000004
        }

        /// <summary>
        /// Win32 error codes returned by the display functions; InSufficientBuffer (122) means the
        /// counts grew between the size query and the query itself.
        /// </summary>
        public enum StatusCode : uint
        {
            Success = 0,
            InvalidParameter = 87,
            NotSupported = 50,
            AccessDenied = 5,
            GenFailure = 31,
            BadConfiguration = 1610,
            InSufficientBuffer = 0x7A
        }

        [Flags]
        private enum DisplayConfigFlags : uint
        {
            Zero = 0x00000000,
            PathActive = 0x00000001
        }

        /// <summary>
        /// Tells which member of the DisplayConfigModeInfo union holds data: Source uses
        /// sourceMode, Target uses targetMode.
        /// </summary>
        [Flags]
        private enum DisplayConfigModeInfoType : uint
        {
            Zero = 0x00000000,
            Source = 0x00000001,
            Target = 0x00000002
        }
        
        [Flags]
        private enum DisplayConfigPixelFormat : uint
        {
            Zero = 0x00000000,
            Pixelformat8Bpp = 0x00000001,
            Pixelformat16Bpp = 0x00000002,
            Pixelformat24Bpp = 0x00000003,
            Pixelformat32Bpp = 0x00000004,
            PixelformatNongdi = 0x00000005
        }

        [Flags]
        private enum DisplayConfigRotation : uint
        {
            Zero = 0x00000000,
            Identity = 0x00000001,
            Rotate90 = 0x00000002,
            Rotate180 = 0x00000003,
            Rotate270 = 0x00000004
        }

        [Flags]
        private enum DisplayConfigScaling : uint
        {
            Zero = 0x00000000,
            Identity = 0x00000001,
            Centered = 0x00000002,
            Stretched = 0x00000003,
            Aspectratiocenteredmax = 0x00000004,
            Custom = 0x00000005,
            Preferred = 0x00000080
        }

        /// <summary>
        /// Upper-field-first shares the value 2 with Interlaced, as in the native enumeration.
        /// </summary>
        [Flags]
        private enum DisplayConfigScanLineOrdering : uint
        {
            Unspecified = 0x00000000,
            Progressive = 0x00000001,
            Interlaced = 0x00000002,
            InterlacedUpperfieldfirst = 0x00000002,
            InterlacedLowerfieldfirst = 0x00000003
        }

        /// <summary>
        /// Backed by int rather than uint, but still 4 bytes, so the enclosing layout is unchanged.
        /// </summary>
        [Flags]
        private enum DisplayConfigSourceStatus : int
        {
            Zero = 0x00000000,
            InUse = 0x00000001
        }
        
        [Flags]
        private enum DisplayConfigTargetStatus : uint
        {
            Zero = 0x00000000,
            InUse = 0x00000001,
            Forcible = 0x00000002,
            ForcedAvailabilityBoot = 0x00000004,
            ForcedAvailabilityPath = 0x00000008,
            ForcedAvailabilitySystem = 0x00000010
        }
        
        /// <summary>
        /// These values also equal the SDC_TOPOLOGY_* flags of SetDisplayConfig, which lets
        /// SetDisplayModelOld OR them straight into its flags argument.
        /// </summary>
        [Flags]
        private enum DisplayConfigTopologyId : uint
        {
            Zero = 0x00000000,
            Internal = 0x00000001,
            Clone = 0x00000002,
            Extend = 0x00000004,
            External = 0x00000008
        }

        /// <summary>
        /// Other is -1 and Internal sets the high bit, matching the native 32-bit values.
        /// </summary>
        [Flags]
        private enum DisplayConfigVideoOutputTechnology : uint
        {
            Other = 0xFFFFFFFF,
            Hd15 = 0x00000000,
            Svideo = 0x00000001,
            CompositeVideo = 0x00000002,
            ComponentVideo = 0x00000003,
            Dvi = 0x00000004,
            Hdmi = 0x00000005,
            Lvds = 0x00000006,
            DJpn = 0x00000008,
            Sdi = 0x00000009,
            DisplayportExternal = 0x0000000A,
            DisplayportEmbedded = 0x0000000B,
            UdiExternal = 0x0000000C,
            UdiEmbedded = 0x0000000D,
            Sdtvdongle = 0x0000000E,
            Internal = 0x80000000
        }
        
        [Flags]
        private enum D3DmdtVideoSignalStandard : uint
        {
            Uninitialized = 0,
            VesaDmt = 1,
            VesaGtf = 2,
            VesaCvt = 3,
            Ibm = 4,
            Apple = 5,
            NtscM = 6,
            NtscJ = 7,
            Ntsc443 = 8,
            PalB = 9,
            PalB1 = 0x0000000A,
            PalG = 0x0000000B,
            PalH = 0x0000000C,
            PalI = 0x0000000D,
            PalD = 0x0000000E,
            PalN = 0x0000000F,
            PalNc = 0x00000010,
            SecamB = 0x00000011,
            SecamD = 0x00000012,
            SecamG = 0x00000013,
            SecamH = 0x00000014,
            SecamK = 0x00000015,
            SecamK1 = 0x00000016,
            SecamL = 0x00000017,
            SecamL1 = 0x00000018,
            Eia861 = 0x00000019,
            Eia861A = 0x0000001A,
            Eia861B = 0x0000001B,
            PalK = 0x0000001C,
            PalK1 = 0x0000001D,
            PalL = 0x0000001E,
            PalM = 0x0000001F,
            Other = 255
        }

        private struct DisplayConfig2DRegion
        {
            public uint cx;
            public uint cy;
        }

        /// <summary>
        /// Native union: infoType, id and the 8-byte adapterId fill the first 16 bytes, and
        /// targetMode and sourceMode overlay each other at offset 16; infoType decides which one is
        /// valid.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct DisplayConfigModeInfo
        {
            [FieldOffset(0)]
            public DisplayConfigModeInfoType infoType;

            [FieldOffset(4)]
            public uint id;

            [FieldOffset(8)]
            public LUID adapterId;

            [FieldOffset(16)]
            public DisplayConfigTargetMode targetMode;

            [FieldOffset(16)]
            public DisplayConfigSourceMode sourceMode;
        }

        /// <summary>
        /// One source-to-target path; field order matches the native path record so arrays of it
        /// marshal element by element.
        /// </summary>
        private struct DisplayConfigPathInfo
        {
            public DisplayConfigPathSourceInfo sourceInfo;
            public DisplayConfigPathTargetInfo targetInfo;
            public DisplayConfigFlags flags;
        }

        private struct DisplayConfigPathSourceInfo
        {
            public LUID adapterId;
            public uint id;
            /// <summary>
            /// Index into the mode array filled by the same QueryDisplayConfig call.
            /// </summary>
            public uint modeInfoIdx;
            public DisplayConfigSourceStatus statusFlags;
        }

        private struct DisplayConfigPathTargetInfo
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public DisplayConfigVideoOutputTechnology outputTechnology;
            public DisplayConfigRotation rotation;
            public DisplayConfigScaling scaling;
            public DisplayConfigRational refreshRate;
            public DisplayConfigScanLineOrdering scanLineOrdering;
            /// <summary>
            /// A bool field marshals as a 4-byte Win32 BOOL by default, matching the native field
            /// size.
            /// </summary>
            public bool targetAvailable;
            public DisplayConfigTargetStatus statusFlags;
        }

        private struct DisplayConfigRational
        {
            public uint numerator;
            public uint denominator;
        }

        private struct DisplayConfigSourceMode
        {
            public int width;
            public int height;
            public DisplayConfigPixelFormat pixelFormat;
            public PointL position;
        }

        private struct DisplayConfigTargetMode
        {
            public DisplayConfigVideoSignalInfo targetVideoSignalInfo;
        }

        private struct DisplayConfigVideoSignalInfo
        {
            /// <summary>
            /// 64-bit pixel clock, matching the native UINT64.
            /// </summary>
            public long pixelRate;
            public DisplayConfigRational hSyncFreq;
            public DisplayConfigRational vSyncFreq;
            public DisplayConfig2DRegion activeSize;
            public DisplayConfig2DRegion totalSize;
            public D3DmdtVideoSignalStandard videoStandard;
            public DisplayConfigScanLineOrdering scanLineOrdering;
        }

        /// <summary>
        /// Adapter identifier as two 32-bit halves, 8 bytes in all.
        /// </summary>
        private struct LUID
        {
            public uint LowPart;
            public UInt32 HighPart;
        }

        private struct PointL
        {
            public Int32 x;
            public Int32 y;
        }

        #endregion Classes, structures and enums

        /// <summary>
        /// Reports how many path and mode elements QueryDisplayConfig will need for the given
        /// flags.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern StatusCode GetDisplayConfigBufferSizes(
            QueryDisplayFlags flags,
            out int numPathArrayElements,
            out int numModeInfoArrayElements);

        /// <summary>
        /// Overload for flags other than DatabaseCurrent, where the topology pointer must be null;
        /// the default IntPtr passes zero.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern StatusCode QueryDisplayConfig(
            QueryDisplayFlags flags,
            ref int numPathArrayElements,
            [Out] DisplayConfigPathInfo[] pathInfoArray,
            ref int modeInfoArrayElements,
            [Out] DisplayConfigModeInfo[] modeInfoArray,
            IntPtr topologyId = default);
        
        /// <summary>
        /// Overload for DatabaseCurrent, the one case where the API writes a topology id.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern StatusCode QueryDisplayConfig(
            QueryDisplayFlags flags,
            ref int numPathArrayElements,
            [Out] DisplayConfigPathInfo[] pathInfoArray,
            ref int modeInfoArrayElements,
            [Out] DisplayConfigModeInfo[] modeInfoArray,
            out DisplayConfigTopologyId topologyId);


        public static bool GetIsExtentModel()
        {
            // True only when the current database topology is exactly Extend; clone or
            // single-display topologies give false, and a failing query throws.
            return GetCurrentMode(QueryDisplayFlags.DatabaseCurrent) == DisplayConfigTopologyId.Extend;
        }

        public static void SetDisplayCloneModel()
        {
            SetDisplayModel(DisplayConfigTopologyId.Clone);
        }

        public static void SetDisplayExtentModel()
        {
            SetDisplayModel(DisplayConfigTopologyId.Extend);
        }

        private static void SetDisplayModelOld(DisplayConfigTopologyId id)
        {
            // Zero path and mode arrays plus SDC_APPLY and a topology flag switch to the stored
            // configuration for that topology; the return value is discarded.
            SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, SDC_APPLY | (uint)id);
        }

        private static void SetDisplayModel(DisplayConfigTopologyId id)
        {
            // Every switch goes through the SetDisplayConfig path.
            SetDisplayModelOld(id);
        }

        //调用系统的工具
        private static void SetDisplayModelNew(DisplayConfigTopologyId id)
        {
            // When DisplaySwitch.exe exists in the system folder, it is started hidden with a
            // switch chosen from the topology ('/clone' for anything unmatched) and is not waited
            // on, so the change may still be in progress on return. Without the tool,
            // SetDisplayConfig is used.
            string displayTool = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "DisplaySwitch.exe");
            if (File.Exists(displayTool))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(displayTool);
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Arguments = id == DisplayConfigTopologyId.Clone ? "/clone" : id == DisplayConfigTopologyId.Extend ? "/extend" :
                    id == DisplayConfigTopologyId.Internal ? "/external" : id == DisplayConfigTopologyId.External ? "/internal" : "/clone";
                Process.Start(startInfo);
                return;
            }
            SetDisplayModelOld(id);
        }

        private static DisplayConfigTopologyId GetCurrentMode(QueryDisplayFlags pathType = QueryDisplayFlags.DatabaseCurrent)
        {
            // Stays Zero unless the DatabaseCurrent overload writes a topology into it.
            var result = DisplayConfigTopologyId.Zero;
            int numPathArrayElements;
            int modeInfoArrayElements;
            StatusCode status = GetDisplayConfigBufferSizes(pathType, out numPathArrayElements,
                out modeInfoArrayElements);

            if (status != StatusCode.Success)
            {
                throw new Exception($"GetDisplayConfigBufferSizesFailed() failed. Status: {status}");
            }

            // Arrays sized exactly to the counts just reported; the query writes the counts it
            // actually filled back through the ref arguments.
            var pathInfoArray = new DisplayConfigPathInfo[numPathArrayElements];
            var modeInfoArray = new DisplayConfigModeInfo[modeInfoArrayElements];

            // Only DatabaseCurrent takes the overload with an out topology.
            status = pathType == QueryDisplayFlags.DatabaseCurrent ? 
                QueryDisplayConfig(pathType, ref numPathArrayElements, pathInfoArray, ref modeInfoArrayElements, modeInfoArray, out result) : 
                QueryDisplayConfig(pathType, ref numPathArrayElements, pathInfoArray, ref modeInfoArrayElements, modeInfoArray);

            // Any failure, including InSufficientBuffer when displays change between the two
            // calls, surfaces as an exception carrying the status.
            if (status != StatusCode.Success)
            {
                throw new Exception($"QueryDisplayConfig() failed. Status: {status}");
            }

            return result;
        }


    }
}
