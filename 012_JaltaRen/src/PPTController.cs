/*
 * Detects a running PowerPoint or WPS presentation program and tracks its editing and slide-show
 * windows in static handles. It can start a show, turn pages, reset the show pointer, close shows
 * and kill hidden leftover processes. Windows are found through EnumWindows and EnumChildWindows,
 * filtered by CheckWindow. CheckIsExistPPTEXE refreshes the four handle fields; check() calls it
 * first, then derives status and the screen flag, and for PowerPoint attaches COM objects. The
 * page, close and play methods read those handles, so check() must run first for them to act on
 * current windows; many methods swallow failures in empty catch blocks.
 */
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.IO;
using JaltaRen.Properties;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Log.Common;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace JaltaRen
{
    /// <summary>
    /// All members are static, so the class acts as one process-wide controller whose handle and
    /// COM fields are shared by every caller without any locking.
    /// </summary>
    public class PPTController
    {
        #region 属性
        /// <summary>
        /// PPT修复次数
        /// </summary>
        static int pptRepairCount = 0;
        /// <summary>
        /// COM wrapper for the running PowerPoint, re-acquired by checkMSPPT through
        /// Marshal.GetActiveObject; when it is null the page methods fall back to sending
        /// keystrokes.
        /// </summary>
        private static Microsoft.Office.Interop.PowerPoint.Application pptApplication;
        /// <summary>
        /// Presentation, slide collection and current slide of that instance, refreshed by
        /// checkMSPPT; slide ends as the slide shown in the first show window when that lookup
        /// succeeds.
        /// </summary>
        private static Microsoft.Office.Interop.PowerPoint.Presentation presentation;
        private static Microsoft.Office.Interop.PowerPoint.Slides slides;
        private static Microsoft.Office.Interop.PowerPoint.Slide slide;

        /// <summary>
        /// COM objects for the WPS presentation program, filled by checkWPSPPT from the
        /// WPP.Application or KWPP.Application registration; a null wpsApplication sends WPS page
        /// turns down the keystroke path.
        /// </summary>
        public static PowerPoint.Application wpsApplication;
        public static PowerPoint.Presentation wpsPresentation;
        public static PowerPoint.Slides wpsSlides;
        public static PowerPoint.Slide wpsSlide;
        /// <summary>
        /// Total slide count and index of the shown slide, read from the WPS objects in
        /// checkWPSPPT; check() resets both to 0 on every call.
        /// </summary>
        public static int slidescount;
        public static int slideIndex;
        /// <summary>
        /// Full path of the active presentation; check() clears it to an empty string before
        /// checkMSPPT or checkWPSPPT fills it.
        /// </summary>
        public static string pptFilePath;
        /// <summary>
        /// Result of check(): 2 when no presentation window was found, 0 when only a main editing
        /// window exists, 1 when a play window exists.
        /// </summary>
        public static int status;

        /// <summary>
        /// Main editing windows found by CheckIsExistPPTEXE: a visible PPTFrameClass or
        /// PP12FrameClass frame for PowerPoint, and the window from GetWpsMainHandel for WPS;
        /// StartPlay uses them as F5 targets.
        /// </summary>
        private static IntPtr officePPTPlayWinMainHandle = IntPtr.Zero;
        private static IntPtr wpsPPTWinMainHandle = IntPtr.Zero;
        /// <summary>
        /// Play-window handles, also replaced on every CheckIsExistPPTEXE call. The Office one is a
        /// visible screenClass window whose title holds the slide keyword, the WPS one a Qt-class
        /// window with the same keyword; non-zero means a show is running.
        /// </summary>
        public static IntPtr officePPTPlayWinHandle = IntPtr.Zero;
        private static IntPtr wpsPPTWinPlayHandle = IntPtr.Zero;

        
        private static IntPtr oldWin = IntPtr.Zero;

        /// <summary>
        /// Selects the branch taken in checkMSPPT; in this class it is only read, so it keeps its
        /// initial false.
        /// </summary>
        private static Boolean isPPTDraw = false;
        /// <summary>
        /// Version string of the application last attached through COM.
        /// </summary>
        private static string pptversion = "";
        /// <summary>
        /// 1 when the play window's left edge equals the primary screen's left edge, otherwise 0;
        /// written by check().
        /// </summary>
        public static int isPlayInMainScren=1;
        private static Boolean isSetHotKey = false;


        /// <summary>
        /// Mirrors the Win32 RECT layout, four 32-bit edges in left, top, right, bottom order, so
        /// GetWindowRect can fill it through an out parameter.
        /// </summary>
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
        #endregion
        #region 基本方法
        
        /// <summary>
        /// 检验电脑上是否有多个WPP或者是PPT程序在运行
        /// </summary>
        public static void WindowsCheck()
        {
            
            // Gathers the visible play and frame windows, then inspects the foreground window; the
            // method only writes log lines, and any exception is swallowed.
            try
            {
                IntPtr playWindowIntptr = IntPtr.Zero;
                // Office play window: a visible screenClass window whose title contains the slide
                // keyword; only the first match is kept.
                WindowInfo[] playWinClass = FindDesktopWindowByNameAndClass("幻灯片", "screenClass", true);

                //查找幻灯片播放窗口（含wps播放窗口）
                if (playWinClass.Length > 0)
                {
                    playWindowIntptr = playWinClass[0].hWnd;
                }
                //查找播放窗口Class名称为PPTFrameClass处于可见状态的窗口
                WindowInfo[] officePlayWindow = FindDesktopWindowByNameAndClass("", "PPTFrameClass", true);
                // Falls back to the older PP12FrameClass frame class when no visible PPTFrameClass
                // window exists.
                if (officePlayWindow.Length == 0)
                {
                    officePlayWindow = FindDesktopWindowByNameAndClass("", "PP12FrameClass", true);
                }
                IntPtr officePlayWindowIntptr = IntPtr.Zero;

                if (officePlayWindow.Length > 0)
                {
                    officePlayWindowIntptr = officePlayWindow[0].hWnd;
                }
                //查找幻灯片播放窗口（含wps播放窗口）
                IntPtr tempPlayWindowIntptr = IntPtr.Zero;
                // WPS play window candidate under the QWidget class, with the same title keyword.
                playWinClass = FindDesktopWindowByNameAndClass("幻灯片", "QWidget", true);
                playWinClass = FindDesktopWindowByNameAndClass("幻灯片", "QWidget", true);
                if (playWinClass.Length > 0)
                {
                    tempPlayWindowIntptr = playWinClass[0].hWnd;
                }
                //查找Class名称为PP11FrameClass处于可见状态的窗口
                IntPtr officeShowWindowHandel = IntPtr.Zero;
                officePlayWindow = FindDesktopWindowByNameAndClass("", "PP11FrameClass", true);
                if (officePlayWindow.Length > 0)
                {
                    officeShowWindowHandel = officePlayWindow[0].hWnd;
                }

                // Acts only when some play window exists; the screenClass window wins over the
                // QWidget one.
                if (playWindowIntptr != IntPtr.Zero || tempPlayWindowIntptr != IntPtr.Zero)
                {
                    IntPtr playWindow=playWindowIntptr==IntPtr.Zero?tempPlayWindowIntptr:playWindowIntptr;
                    
                    IntPtr winHandel = PPTController.FindWindow(null, "微讲师板书工具");
                    IntPtr fowWindow = PPTController.GetForegroundWindow();
                    // 512-character buffer for the foreground window title, logged below with the
                    // handle and the owning process id.
                    StringBuilder lptrString = new StringBuilder(512);
                    //获取接受字符串   
                    PPTController.GetWindowText(fowWindow, lptrString, lptrString.Capacity);
                    int ID;
                    GetWindowThreadProcessId(fowWindow, out ID);
                    // A foreground window that is neither the window found by that title nor the
                    // play window means something else holds the focus.
                    if (fowWindow != winHandel && fowWindow!= playWindow)
                    {
                        bool isPPTorWPS = false;
                        Process[] pro = Process.GetProcesses();
                        //遍历所有进程，选择出wpp和powerpnt进程，如果fowWindow进程在它们之间那么就是自己人激活了窗口
                        foreach (Process pProcess in pro)
                        {
                            // Process names come without the .exe extension and Equals is
                            // case-sensitive, so only processes named exactly wpp or powerpnt
                            // count as the owner.
                            if (pProcess.ProcessName.Equals("wpp") || pProcess.ProcessName.Equals("powerpnt"))
                            {
                                if (pProcess.Id == ID) isPPTorWPS = true;
                            }
                        }
                        LogHelper.Info("抢焦点的窗口句柄值，窗口名称，进程ID:" + fowWindow.ToString() + "|" + lptrString.ToString() + "|" + ID.ToString());
                        


                        // When the foreground owner is not one of those two programs, a second log
                        // line is written.
                        if (!isPPTorWPS)
                        {
                            LogHelper.Info("激活了板书工具播放窗口");
                        } 
                        
                    }
                    
                }
                
            }
            catch
            {
                
            }
            
        }
        /// <summary>
        /// 判断是否存在多余的播放相关窗口句柄并根据情况将其关闭
        /// </summary>
        public static void CloseInvalidWpp()
        {
            // Runs the WPS sweep before the Office sweep; both share this try, so an exception
            // escaping the first would skip the second.
            try
            {
                CloseNoActiveWpp();
                CloseNoActiveofficeApp();
            }
            catch
            {

            }           
        }
        /// <summary>
        /// 检测WPS程序或office程序的播放框是否在运行
        /// </summary>

        public static void check()
        {
            // Resets the published values first, so a probe that finds nothing reports status 2
            // with zero counts and an empty path.
            PPTController.slidescount = 0;
            PPTController.slideIndex = 0;
            PPTController.pptFilePath = "";
            PPTController.status = 2;
            try
            {
                try
                {
                    // Refreshes all four handle fields; the branches below read only those fields,
                    // not the boolean it returns.
                    CheckIsExistPPTEXE();
                    // No play window: status becomes 0 if either main window exists, otherwise it
                    // stays 2.
                    if (officePPTPlayWinHandle == IntPtr.Zero && wpsPPTWinPlayHandle == IntPtr.Zero)
                    {
                        if (officePPTPlayWinMainHandle != IntPtr.Zero)
                        {
                            PPTController.status = 0;
                        }
                        
                        if (wpsPPTWinMainHandle != IntPtr.Zero)
                        {
                            PPTController.status = 0;

                        }
                    }
                    else
                    {
                        // A play window exists; Office is tested first, so when both programs are
                        // showing only the Office branch runs.
                        PPTController.status = 1;
                        if (officePPTPlayWinHandle != IntPtr.Zero)
                        {
                            Rect r;
                            r = new Rect();
                            PPTController.GetWindowRect(PPTController.officePPTPlayWinHandle, out r);
                            // Only left edges are compared: a primary screen starting at x=0 and a
                            // show window at x=1920 give isPlayInMainScren = 0, while a show at
                            // x=0 gives 1.
                            int pLeft = Screen.PrimaryScreen.Bounds.Left;
                            if (r.Left != pLeft)
                            {
                                PPTController.isPlayInMainScren = 0;
                            }
                            else
                            {
                                PPTController.isPlayInMainScren = 1;
                            }
                            // Only the Office path attaches COM objects here; the WPS branch
                            // measures its window and stops.
                            checkMSPPT();
                        }
                        //check wpp
                        else if (wpsPPTWinPlayHandle != IntPtr.Zero)
                        {
                            Rect r;
                            r = new Rect();
                            PPTController.GetWindowRect(PPTController.wpsPPTWinPlayHandle, out r);
                            int pLeft = Screen.PrimaryScreen.Bounds.Left;
                            if (r.Left != pLeft)
                            {
                                PPTController.isPlayInMainScren = 0;
                            }
                            else
                            {
                                PPTController.isPlayInMainScren = 1;
                            }
                        }

                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 检查PowerPoint进程是否在运行中，并设置当前PPT文件名称
        /// </summary>
        /// <returns></returns>
        public static Boolean CheckIsExistPPTEXE()
        {
            // Each handle is searched into a local first and then copied to its field, so every
            // call replaces all four values and clears any window that is gone.
            try
            {
                IntPtr officePPTPlayWinMainHandleTemp = IntPtr.Zero;
                IntPtr officePPTPlayWinHandleTemp = IntPtr.Zero;
                IntPtr wpsPPTPlayWinHandleTemp = IntPtr.Zero;
                IntPtr wpsPPTPlayWinHandleTemp1 = IntPtr.Zero;
                //查找幻灯片播放窗口（含wps播放窗口）
                WindowInfo[] officePlayWindow = FindDesktopWindowByNameAndClass("幻灯片", "screenClass", true);

                
                if (officePlayWindow.Length > 0)
                {
                    wpsPPTPlayWinHandleTemp1 = officePlayWindow[0].hWnd;
                }

                //查找播放窗口Class名称为PPTFrameClass处于可见状态的窗口
                officePlayWindow = FindDesktopWindowByNameAndClass("", "PPTFrameClass", true);

                if (officePlayWindow.Length > 0)
                {
                    officePPTPlayWinMainHandleTemp = officePlayWindow[0].hWnd;
                }
                
                // 2013以下版本处理
                if (officePlayWindow.Length == 0)
                {
                    officePlayWindow = FindDesktopWindowByNameAndClass("", "PP12FrameClass", true);

                    foreach (var winInfo in officePlayWindow)
                    {
                        if (!winInfo.szWindowName.ToLower().Contains("wps"))
                            officePPTPlayWinMainHandleTemp = winInfo.hWnd;
                    }
                }
                officePPTPlayWinMainHandle = officePPTPlayWinMainHandleTemp;
                officePPTPlayWinHandle = wpsPPTPlayWinHandleTemp1;

                // WPS main window through the newer lookup first, then the PP11FrameClass/MDI
                // route.
                IntPtr mainHWnd = GetWpsMainHandel();
                wpsPPTPlayWinHandleTemp = GetWpsPlayHandel();
                
                wpsPPTWinMainHandle = mainHWnd;
                wpsPPTWinPlayHandle = wpsPPTPlayWinHandleTemp;

                // True when either main editing window was found; a play window alone does not
                // make it true.
                if (officePPTPlayWinMainHandle == IntPtr.Zero && wpsPPTWinMainHandle == IntPtr.Zero) return false;                 

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static IntPtr GetWpsPlayHandel()
        {
            WindowInfo targetWindowIno = null;

            // Tries class Qt5QWindowIcon before QWidget; the callback keeps the first visible
            // window titled with the keyword and returns false to end that enumeration, and the
            // loop stops once a class yields a window. Zero when neither matches.
            foreach (var prefix in new[] { "Qt5QWindowIcon", "QWidget" })
            {
                FindDesktopWindowByNameAndClass("幻灯片", prefix, true, windowInfo =>
                {
                    targetWindowIno = windowInfo;
                    return false;
                });

                if (targetWindowIno != null) break;
            }

            return targetWindowIno?.hWnd ?? IntPtr.Zero;
        }

        private static IntPtr GetWpsMainHandel()
        {
            // Takes the GetWps2019MainHandel result when non-zero and only then falls back to
            // GetWps2016MainHandel.
            var mainHandel = GetWps2019MainHandel();

            if (mainHandel != IntPtr.Zero) return mainHandel;

            mainHandel = GetWps2016MainHandel();

            return mainHandel;
        }

        /// <summary>
        /// Three-step descent: first visible top-level PP11FrameClass window, then its first
        /// visible MDIClient descendant, then the first visible window inside that. The innermost
        /// window is returned, not the frame, and only when its title is non-empty; any missing
        /// step yields IntPtr.Zero.
        /// </summary>
        private static IntPtr GetWps2016MainHandel()
        {
            var mainHandle =IntPtr.Zero;
            FindDesktopWindowByNameAndClass("", "PP11FrameClass", true, windowInfo =>
            {
                mainHandle = windowInfo.hWnd;
                return false;
            });

            if (mainHandle == IntPtr.Zero) return IntPtr.Zero;

            var mdiHandel = IntPtr.Zero;
            EnumChildWindows(mainHandle, null, "MDIClient", true, childWindowInfo =>
            {
                mdiHandel = childWindowInfo.hWnd;
                return false;
            });

            if (mdiHandel == IntPtr.Zero) return IntPtr.Zero;

            WindowInfo mdiWindowInfo = null; ;
            EnumChildWindows(mdiHandel, null, null, true, tempMdiWindowInfo =>
            {
                mdiWindowInfo = tempMdiWindowInfo;
                return false;
            });

            return mdiWindowInfo != null && !string.IsNullOrEmpty(mdiWindowInfo.szWindowName) ? mdiWindowInfo.hWnd : IntPtr.Zero;
        }

        /// <summary>
        /// Scans visible top-level windows whose title contains "WPS Office", with any class, and
        /// returns the first whose first-child chain reaches a PP11FrameClass window; the callback
        /// returns true on other windows so scanning continues.
        /// </summary>
        private static IntPtr GetWps2019MainHandel()
        {
            var mainWindowHandel = IntPtr.Zero;
            FindDesktopWindowByNameAndClass("WPS Office", "", true, windowInfo => {

                if (GetChildWpsPptHandel(windowInfo.hWnd) != IntPtr.Zero)
                {
                    mainWindowHandel = windowInfo.hWnd;
                    return false;
                }

                return true;
                    
            });
            return mainWindowHandel;
        }

        /// <summary>
        /// Walks down the first-child chain from mainHWnd, returning the first PP11FrameClass
        /// window met. It returns zero at the first invisible window or when a window has no child.
        /// Example: visible A, then B of that class, returns B; A, then a hidden C of that class,
        /// returns zero because visibility is tested first.
        /// </summary>
        private static IntPtr GetChildWpsPptHandel(IntPtr mainHWnd)
        {
            WindowInfo modelInfo;
            while ((modelInfo = GetFirstChildHandel(mainHWnd)) != null)
            {
                if (!modelInfo.isVisible) return IntPtr.Zero;

                if (modelInfo.szClassName == "PP11FrameClass")
                {
                    return modelInfo.hWnd;
                }

                mainHWnd = modelInfo.hWnd;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns the first window EnumChildWindows reports under hWndParent, visible or not since
        /// null disables that filter, or null when there is none; the callback's false ends the
        /// enumeration after one hit.
        /// </summary>
        private static WindowInfo GetFirstChildHandel(IntPtr hWndParent)
        {
            WindowInfo windowInfo = null;

            EnumChildWindows(hWndParent, null, null, null, tempWindowInfo =>
            {
                windowInfo = tempWindowInfo;
                return false;
            });

            return windowInfo;
        }


        /// <summary>
        /// 检查Microsoft PowerPoint播放状态
        /// </summary>
        private static void checkMSPPT()
        {
            // Attaches to the running PowerPoint through the running-object table and refreshes
            // presentation, slides, slide and pptFilePath; an exception at any unguarded step ends
            // the method silently.
            Object obj = null;
            try
            {
                

                // The draw branch only re-acquires the application; on failure it runs PptRepair
                // while pptRepairCount is under 4, so at most four repairs happen, as nothing here
                // resets the counter.
                if (isPPTDraw)
                {
                    try
                    {
                        pptApplication = null;
                        obj = Marshal.GetActiveObject("PowerPoint.Application");
                        if (obj != null) pptApplication = (Microsoft.Office.Interop.PowerPoint.Application)obj;
                    }
                    catch
                    {
                        if (pptRepairCount < 4)
                        {
                            PptRepair();
                            pptRepairCount++;
                        }
                    }
                    // The show-window count is read only after a successful attach; a count above
                    // zero means a show is running.
                    if (pptApplication != null && pptApplication.SlideShowWindows.Count > 0)
                    {
                        status = 1;
                    }
                }
                else
                {
                    try
                    {
                        if (pptApplication != null)
                        {
                            // Releases the wrapper from the previous poll before replacing it with
                            // a fresh one.
                            Marshal.ReleaseComObject(pptApplication);
                        }
                        pptApplication = null;
                        obj = Marshal.GetActiveObject("PowerPoint.Application");
                        if (obj != null) pptApplication = (Microsoft.Office.Interop.PowerPoint.Application)obj;
                    }
                    catch
                    {
                        // A non-null obj here means GetActiveObject succeeded and the cast failed,
                        // and only that case is logged; this branch counts the attempt but does
                        // not call PptRepair.
                        if (obj != null)
                        {
                            LogHelper.Info("将运行对象转换为COM对象出现问题,将进行PPT修复");
                        }
                        if (pptRepairCount < 4)
                        {
                            pptRepairCount++;
                        }
                    }

                    if (pptApplication != null)
                    {
                        pptversion = pptApplication.Version;
                        // ActiveWindow.Presentation is the fallback when ActivePresentation
                        // throws; if it throws too, the outer catch ends the method.
                        try
                        {
                            pptFilePath = pptApplication.ActivePresentation.FullName;
                        }
                        catch
                        {
                            pptFilePath = pptApplication.ActiveWindow.Presentation.FullName;
                        }
                        try
                        {
                            presentation = pptApplication.ActivePresentation;
                        }
                        catch
                        {
                            presentation = pptApplication.ActiveWindow.Presentation;
                        }
                        slides = presentation.Slides;
                        // First uses the slide selected in the active editing window; PowerPoint
                        // collections are 1-based, so SlideShowWindows[1] is the first show
                        // window.
                        try
                        {
                            slide = slides[pptApplication.ActiveWindow.Selection.SlideRange.SlideNumber];
                            PPTController.status = 1;
                            // When the show pointer is the pen and the CanUsePPTPen app setting
                            // parses as false, the pointer is switched to auto arrow;
                            // Boolean.Parse needs the setting to read true or false.
                            if (pptApplication.SlideShowWindows[1].View.PointerType == Microsoft.Office.Interop.PowerPoint.PpSlideShowPointerType.ppSlideShowPointerPen && !Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["CanUsePPTPen"]))
                            {
                                pptApplication.SlideShowWindows[1].View.PointerType = Microsoft.Office.Interop.PowerPoint.PpSlideShowPointerType.ppSlideShowPointerAutoArrow;
                            }
                            // The slide finally kept is the one shown in the first show window,
                            // overriding the selection-based value.
                            slide = pptApplication.SlideShowWindows[1].View.Slide;
                        }
                        catch
                        {
                            // Reached when the selection or show lookup throws: takes the shown
                            // slide directly and applies the same pen rule.
                            slide = pptApplication.SlideShowWindows[1].View.Slide;
                            PPTController.status = 1;
                            if (pptApplication.SlideShowWindows[1].View.PointerType == Microsoft.Office.Interop.PowerPoint.PpSlideShowPointerType.ppSlideShowPointerPen && !Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["CanUsePPTPen"]))
                            {
                                pptApplication.SlideShowWindows[1].View.PointerType = Microsoft.Office.Interop.PowerPoint.PpSlideShowPointerType.ppSlideShowPointerAutoArrow;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Attaches to the WPS presentation program through WPP.Application, or KWPP.Application
        /// when that fails. It then reads the file path, presentation, slide count and shown slide
        /// index; the count and index reads have their own catch blocks, so one failing leaves the
        /// other to run.
        /// </summary>
        private static void checkWPSPPT()
        {
            Object obj = null;
            try
            {
                try
                {
                    Marshal.FinalReleaseComObject(wpsApplication);
                    wpsApplication = null;
                    obj = Marshal.GetActiveObject("WPP.Application");

                    if (obj != null) wpsApplication = (PowerPoint.Application)obj;
                }
                catch
                {
                    try
                    {
                        obj = Marshal.GetActiveObject("KWPP.Application");
                        if (obj != null) wpsApplication = (PowerPoint.Application)obj;
                    }
                    catch
                    {

                    }
                }

                if (wpsApplication != null)
                {
                    pptversion = wpsApplication.Version;
                    try
                    {
                        pptFilePath = wpsApplication.ActivePresentation.FullName;
                    }
                    catch
                    {
                        pptFilePath = wpsApplication.ActiveWindow.Presentation.FullName;
                    }
                    try
                    {
                        wpsPresentation = wpsApplication.ActivePresentation;
                    }
                    catch
                    {
                        wpsPresentation = wpsApplication.ActiveWindow.Presentation;
                    }
                    //取wps总共的页数
                    try
                    {
                        wpsSlides = wpsPresentation.Slides;
                        slidescount = wpsSlides.Count;
                    }
                    catch
                    {
                    }
                    //取wps当前幻灯片位置
                    try
                    {
                        wpsSlide = wpsApplication.SlideShowWindows[1].View.Slide;
                        slideIndex = wpsSlide.SlideIndex;
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 播放中的演示文稿翻到下一页
        /// </summary>
        public static void PPTNextPage()
        {
            // Turns to the next page, preferring Office over WPS when both play handles are set.
            // With a COM object it brings the play window forward and calls View.Next on the first
            // show window. Without one, or if that call throws, it sends Page Down and notifies
            // the other window through Program.SendMessage; the COM path sends no such message.
            try
            {
                if (officePPTPlayWinHandle != IntPtr.Zero || wpsPPTWinPlayHandle != IntPtr.Zero)
                {
                    if (officePPTPlayWinHandle != IntPtr.Zero)
                    {
                        if (pptApplication == null)
                        {
                            SetForegroundWindow(officePPTPlayWinHandle);
                            // SendKeys types into whichever window has focus, so
                            // SetForegroundWindow must come first.
                            SendKeys.SendWait("{PGDN}");
                            Program.SendMessage("微讲师板书工具", "pgdn");
                        }
                        else
                        {
                            try
                            {
                                SetForegroundWindow(officePPTPlayWinHandle);
                                pptApplication.SlideShowWindows[1].View.Next();
                            }
                            catch
                            {
                                SetForegroundWindow(officePPTPlayWinHandle);
                                SendKeys.SendWait("{PGDN}");
                                Program.SendMessage("微讲师板书工具", "pgdn");
                            }
                        }
                    }
                    else if (wpsPPTWinPlayHandle != IntPtr.Zero)
                    {
                        if (wpsApplication == null)
                        {
                            SetForegroundWindow(wpsPPTWinPlayHandle);
                            SendKeys.SendWait("{PGDN}");
                            Program.SendMessage("微讲师板书工具", "pgdn");
                        }
                        else
                        {
                            try
                            {
                                SetForegroundWindow(wpsPPTWinPlayHandle);
                                wpsApplication.SlideShowWindows[1].View.Next();
                            }
                            catch
                            {
                                SetForegroundWindow(wpsPPTWinPlayHandle);
                                SendKeys.SendWait("{PGDN}");
                                Program.SendMessage("微讲师板书工具", "pgdn");
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 播放中的演示文稿翻到上一页
        /// </summary>
        public static void PPTPrePage()
        {
            // Mirror of PPTNextPage using View.Previous and Page Up, with the same
            // Office-before-WPS order and the same fallback rules.
            try
            {
                if (officePPTPlayWinHandle != IntPtr.Zero || wpsPPTWinPlayHandle != IntPtr.Zero)
                {
                    if (officePPTPlayWinHandle != IntPtr.Zero)
                    {
                        if (pptApplication == null)
                        {
                            SetForegroundWindow(officePPTPlayWinHandle);
                            SendKeys.SendWait("{PGUP}");
                            Program.SendMessage("微讲师板书工具", "pgup");
                        }
                        else
                        {
                            try
                            {
                                SetForegroundWindow(officePPTPlayWinHandle);
                                pptApplication.SlideShowWindows[1].View.Previous();
                            }
                            catch
                            {
                                SetForegroundWindow(officePPTPlayWinHandle);
                                SendKeys.SendWait("{PGUP}");
                                Program.SendMessage("微讲师板书工具", "pgup");
                            }
                        }
                    }
                    else if (wpsPPTWinPlayHandle != IntPtr.Zero)
                    {
                        if (wpsApplication == null)
                        {
                            SetForegroundWindow(wpsPPTWinPlayHandle);
                            SendKeys.SendWait("{PGUP}");
                            Program.SendMessage("微讲师板书工具", "pgup");
                        }
                        else
                        {
                            try
                            {
                                SetForegroundWindow(wpsPPTWinPlayHandle);
                                wpsApplication.SlideShowWindows[1].View.Previous();
                            }
                            catch
                            {
                                SetForegroundWindow(wpsPPTWinPlayHandle);
                                SendKeys.SendWait("{PGUP}");
                                Program.SendMessage("微讲师板书工具", "pgup");
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 向播放窗口发送PageDown翻到下一页
        /// </summary>
        public static void NextPage()
        {
            // Ignores the stored handles and looks windows up by class alone with FindWindow,
            // preferring screenClass over QWidget; the pgdn message is sent even when neither
            // window was found.
            try
            {
                IntPtr screenWindow = FindWindow("screenClass", null);
                // Any top-level window of class QWidget matches, whatever its title.
                IntPtr qWidgetWindow = FindWindow("QWidget", null);
                if (screenWindow != IntPtr.Zero)
                {
                    SetForegroundWindow(screenWindow);
                    SendKeys.SendWait("{PGDN}");
                }
                else if (qWidgetWindow != IntPtr.Zero)
                {
                    SetForegroundWindow(qWidgetWindow);
                    SendKeys.SendWait("{PGDN}");
                }
                Program.SendMessage("微讲师板书工具", "pgdn");
            }
            catch (Exception ex)
            {
                LogHelper.Info("翻下一页出现错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 向播放窗口发送PageUp翻到上一页
        /// </summary>
        public static void PrePage()
        {
            // Same lookup as NextPage, sending Page Up and the pgup message instead.
            try
            {
                IntPtr screenWindow = FindWindow("screenClass", null);
                IntPtr qWidgetWindow = FindWindow("QWidget", null);
                if (screenWindow != IntPtr.Zero)
                {
                    SetForegroundWindow(screenWindow);
                    SendKeys.SendWait("{PGUP}");
                }
                else if (qWidgetWindow != IntPtr.Zero)
                {
                    SetForegroundWindow(qWidgetWindow);
                    SendKeys.SendWait("{PGUP}");
                }
                Program.SendMessage("微讲师板书工具", "pgup");
            }
            catch (Exception ex)
            {
                LogHelper.Info("翻上一页出现错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 将PowerPoint放映窗口的指针重置为箭头
        /// </summary>
        public static void SetPPTCursor()
        {
            // Attaches to PowerPoint again; when GetActiveObject throws, the previous
            // pptApplication is kept.
            try
            {
                Object obj = Marshal.GetActiveObject("PowerPoint.Application");
                if (obj != null) pptApplication = (Microsoft.Office.Interop.PowerPoint.Application)obj;
            }
            catch
            {
            }
            if (pptApplication != null)
            {
                try
                {
                    // Sets the first show window's pointer to auto arrow and then to arrow,
                    // activating the window around each change; without a show window the index
                    // throws and the error is logged.
                    pptApplication.SlideShowWindows[1].Activate();
                    pptApplication.SlideShowWindows[1].View.PointerType = Microsoft.Office.Interop.PowerPoint.PpSlideShowPointerType.ppSlideShowPointerAutoArrow;
                    pptApplication.SlideShowWindows[1].Activate();
                    pptApplication.SlideShowWindows[1].View.PointerType = Microsoft.Office.Interop.PowerPoint.PpSlideShowPointerType.ppSlideShowPointerArrow;
                    pptApplication.SlideShowWindows[1].Activate();
                }
                catch (Exception ex)
                {
                    LogHelper.Info("设置为画笔的时候出错：" + ex.Message);
                }
            }
        }
        #endregion
        #region 播放外部过渡动画
        /// <summary>
        /// 发送Ctrl+A
        /// </summary>
        /// <param name="hWnd"></param>
        private static void SendCtrlA(IntPtr hWnd)
        {
            // Virtual key 17 with flag 2 releases Ctrl, whatever the local name says: the sequence
            // is Ctrl down, A down, A up, Ctrl up, typed into whatever window is foreground after
            // SetForegroundWindow.
            uint KeyDown = 2;
            int KeyChar = 17;

            SetForegroundWindow(hWnd);

            keybd_event((byte)KeyChar, 0, 0, 0);
            keybd_event(65, 0, 0, 0);//65 ->Key A
            keybd_event(65, 0, KeyDown, 0);
            keybd_event((byte)KeyChar, 0, KeyDown, 0);
        }
        /// <summary>
        /// 发送Ctrl+M
        /// </summary>
        /// <param name="hWnd"></param>
        private static void SendCtrlM(IntPtr hWnd)
        {
            // Same press-and-release sequence as SendCtrlA, with virtual key 77 in place of A.
            uint KeyDown = 2;
            int KeyChar = 17;

            SetForegroundWindow(hWnd);

            keybd_event((byte)KeyChar, 0, 0, 0);
            keybd_event(77, 0, 0, 0);//77 ->Key M
            keybd_event(77, 0, KeyDown, 0);
            keybd_event((byte)KeyChar, 0, KeyDown, 0);
        }
        /// <summary>
        /// 发送Ctrl+P
        /// </summary>
        /// <param name="hWnd"></param>
        private static void SendCtrlP(IntPtr hWnd)
        {
            // Builds four keyboard INPUT records for one SendInput call: Ctrl down, P down, Ctrl
            // up, P up, since records 2 and 3 carry the key-up flag. They are injected in that
            // order into the input stream, reaching the window made foreground just before.
            INPUT[] input = new INPUT[4];
            input[0] = new INPUT();
            input[1] = new INPUT();
            input[2] = new INPUT();
            input[3] = new INPUT();
            input[0].type = input[1].type = input[2].type = input[3].type = (int)InputType.INPUT_KEYBOARD;
            input[0].ki.wVk = input[2].ki.wVk = (int)KeyBDEventType.VK_CTRL_LEFT;
            input[1].ki.wVk = input[3].ki.wVk = (int)KeyBDEventType.VK_P;
            input[2].ki.dwFlags = input[3].ki.dwFlags = (int)KeyEventF.KEYEVENTF_KEYUP;
            SetForegroundWindow(hWnd);
            // cbSize must be the size of one INPUT record; ret holds the number of events inserted
            // and is not checked.
            uint ret = SendInput(4, input, Marshal.SizeOf(input[0]));  
        }
        /// <summary>
        /// Same SendInput sequence as SendCtrlP, with the M key.
        /// </summary>
        private static void SendCtrlAndM(IntPtr hWnd)
        {
            INPUT[] input = new INPUT[4];
            input[0] = new INPUT();
            input[1] = new INPUT();
            input[2] = new INPUT();
            input[3] = new INPUT();
            input[0].type = input[1].type = input[2].type = input[3].type = (int)InputType.INPUT_KEYBOARD;
            input[0].ki.wVk = input[2].ki.wVk = (int)KeyBDEventType.VK_CTRL_LEFT;
            input[1].ki.wVk = input[3].ki.wVk = (int)KeyBDEventType.VK_M;
            input[2].ki.dwFlags = input[3].ki.dwFlags = (int)KeyEventF.KEYEVENTF_KEYUP;
            SetForegroundWindow(hWnd);
            uint ret = SendInput(4, input, Marshal.SizeOf(input[0]));
        }
        #endregion
        #region 源文件方法
        /// <summary>
        /// Packs a color as 0x00BBGGRR, the Win32 COLORREF byte order. Example: R=0x12, G=0x34,
        /// B=0x56 gives 0x34&lt;&lt;8 = 0x3400, then 0x3400|0x12 = 0x3412, and 0x56&lt;&lt;16 |
        /// 0x3412 = 0x563412.
        /// </summary>
        public static int ParseRGB(System.Drawing.Color color)
        {
            return (color.B << 16) | ((ushort)(((ushort)(color.G << 8)) | color.R));
        }
        public static void ClosePPT()
        {
            // Closes every show that has a play handle, Office first, using the handles from the
            // last CheckIsExistPPTEXE call.
            try
            {
                if (officePPTPlayWinHandle != IntPtr.Zero) CloseOfficePPT(officePPTPlayWinHandle);
                if (wpsPPTWinPlayHandle != IntPtr.Zero) CloseWPSPPT(wpsPPTWinPlayHandle);
            }
            catch
            {
            }
        }

        private static void CloseOfficePPT(IntPtr officePPTPlayWinHandle)
        {
            pptApplication = null;
            try
            {

                if (pptApplication != null)
                {
                    pptApplication.ActivePresentation.SlideShowWindow.View.Exit();
                }
                else
                {
                    SetForegroundWindow(officePPTPlayWinHandle);
                    // The play window is brought forward and WM_CLOSE is sent synchronously;
                    // SendMessage returns only after the window has handled it.
                    SendMessage(officePPTPlayWinHandle, WM_CLOSE, 0, 0);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Closes the WPS play window by the same foreground-then-WM_CLOSE route.
        /// </summary>
        private static void CloseWPSPPT(IntPtr wpsPPTPlayWinHandle)
        {
            try
            {
                
                wpsApplication = null;
                if (wpsApplication != null)
                {
                    wpsApplication.ActivePresentation.SlideShowWindow.View.Exit();
                }
                else
                {
                    SetForegroundWindow(wpsPPTPlayWinHandle);
                    SendMessage(wpsPPTPlayWinHandle, WM_CLOSE, 0, 0);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private static void CloseNoActiveWpp()
        {
            try
            {
                // With isVisible false, CheckWindow matches only hidden windows, so this lists
                // hidden top-level PP11FrameClass windows.
                WindowInfo[] playWindow = FindDesktopWindowByNameAndClass("", "PP11FrameClass", false);
                for (int i = 0; i < playWindow.Length; i++)
                {
                    IntPtr playWindowIntPtr = playWindow[i].hWnd;
                    if (playWindowIntPtr != IntPtr.Zero)
                    { 
                        int ID;
                        GetWindowThreadProcessId(playWindowIntPtr, out ID);
                        //如果这个wpp进程不是激活运行当前进程，那么尝试关掉它

                        //正常打开的主窗口，不含想打死的
                        if (!(playWindow[i].szWindowName.Equals("wpp") || playWindow[i].szWindowName.Equals("WPS 演示")))
                        {
                            Process[] pro = Process.GetProcesses();
                            //遍历所有进程，找出窗口所属的wpp进程并关掉它
                            foreach (Process pProcess in pro)
                            {
                                // Kill ends the owning wpp process at once, closing every window
                                // it has.
                                if (pProcess.ProcessName.Equals("wpp") && pProcess.Id == ID)
                                {
                                    LogHelper.Info("发现残留wpp程序，进程ID为" + pProcess.Id.ToString() + ",将其关闭");
                                    pProcess.Kill();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        private static void CloseNoActiveofficeApp()
        {
            try
            {
                // Collects hidden windows of both PowerPoint frame classes; both lists go through
                // the same test below.
                WindowInfo[] playWindow = FindDesktopWindowByNameAndClass("", "PPTFrameClass", false);
                WindowInfo[] playWindowPP12 = FindDesktopWindowByNameAndClass("", "PP12FrameClass", false);
                for (int i = 0; i < playWindow.Length; i++)
                {
                    IntPtr playWindowIntPtr = playWindow[i].hWnd;
                    if (playWindowIntPtr != IntPtr.Zero)
                    {
                        int ID;
                        GetWindowThreadProcessId(playWindowIntPtr, out ID);
                        string szWindowName = playWindow[i].szWindowName.ToLower();
                        //正常打开的主窗口，不含想打死的
                        if (!(szWindowName.Contains("microsoft powerpoint") && !szWindowName.Contains(".ppt") && !szWindowName.Contains(".pptx")))
                        {
                            Process[] pro = Process.GetProcesses();
                            //遍历所有进程，找出窗口所属的powerpnt进程并关掉它
                            foreach (Process pProcess in pro)
                            {
                                if (pProcess.ProcessName.Equals("powerpnt") && pProcess.Id == ID)
                                {
                                    LogHelper.Info("发现残留offic ppt程序，进程ID为" + pProcess.Id.ToString() + ",将其关闭");
                                    pProcess.Kill();
                                }
                            }
                        }
                    }
                }
                for (int i = 0; i < playWindowPP12.Length; i++)
                {
                    IntPtr playWindowIntPtr = playWindowPP12[i].hWnd;
                    if (playWindowIntPtr != IntPtr.Zero)
                    {
                        int ID;
                        GetWindowThreadProcessId(playWindowIntPtr, out ID);
                        string szWindowName = playWindowPP12[i].szWindowName.ToLower();
                        //正常打开的主窗口，不含想打死的
                        if (!(szWindowName.Contains("microsoft powerpoint") && !szWindowName.Contains(".ppt") && !szWindowName.Contains(".pptx")))
                        {
                            Process[] pro = Process.GetProcesses();
                            //遍历所有进程，找出窗口所属的powerpnt进程并关掉它
                            foreach (Process pProcess in pro)
                            {
                                if (pProcess.ProcessName.Equals("powerpnt") && pProcess.Id == ID)
                                {
                                    LogHelper.Info("发现残留offic ppt程序，进程ID为" + pProcess.Id.ToString() + ",将其关闭");
                                    pProcess.Kill();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #endregion
        #region windows底层通讯
        /// <summary>
        /// ANSI GetWindowText, used by WindowsCheck to read the foreground window's title into a
        /// StringBuilder.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowText")]
        extern static int GetWindowText(IntPtr hWnd,
                                        StringBuilder sb,
                                        int sbleng);

        /// <summary>
        /// Unicode FindWindow; a null argument leaves that criterion unchecked, which lets callers
        /// search by class only or by title only.
        /// </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Windows may refuse a foreground change for some callers; the boolean result is ignored
        /// everywhere in this class.
        /// </summary>
        [DllImport("USER32.DLL")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);
        /// <summary>
        /// ShowWindow command values; StartPlay uses SW_SHOWNORMAL.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWNOACTIVATE = 4;

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// WM_CLOSE is the message CloseOfficePPT and CloseWPSPPT send to a play window.
        /// </summary>
        private const int WM_CLOSE = 0x0010;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSCHAR = 0x0106;
        private const int WM_SYSKEYUP = 0x0105;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_CHAR = 0x0100;

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern Int32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

        private const int GWL_STYLE = -16;
        public const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll", EntryPoint = "IsWindow")]
        static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Unicode)]
        extern static int PostMessage(IntPtr hWnd, int Msg, Keys wParam, int lParam);

        /// <summary>
        /// Fills Rect in screen coordinates, which check() compares against the primary screen's
        /// bounds.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        extern static int GetWindowRect(IntPtr hwnd, out Rect lpRect);

        /// <summary>
        /// Writes the owning process id to ID; callers ignore the returned thread id.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// Unicode class-name and title readers; each writes at most nMaxCount characters into the
        /// caller's StringBuilder, truncating longer text.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode)]
        private static extern int GetClassNameW(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextW(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Callback shape for both enumeration APIs: returning true continues the walk, false stops
        /// it.
        /// </summary>
        private delegate bool WNDENUMPROC(IntPtr hWnd, int lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(WNDENUMPROC lpEnumFunc, int lParam);

        /// <summary>
        /// EnumChildWindows also reports descendants of children, not only direct children.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, WNDENUMPROC lpEnumFunc, int lParam);
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Single-key injection used by SendCtrlA and SendCtrlM; the other two senders use
        /// SendInput.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "keybd_event", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]

        static extern void keybd_event(
            byte bVk, //虚拟键值
            byte bScan,// 0
            uint dwFlags,//  0为按下，2为释放
            uint dwExtraInfo //0
            );

        /// <summary>
        /// Explicit layout models the Win32 INPUT union: type at offset 0 and the keyboard, mouse
        /// and hardware variants overlapping at offset 4, so only the variant matching type is
        /// meaningful.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct INPUT
        {
            [FieldOffset(0)]
            public Int32 type;
            [FieldOffset(4)]
            public KEYBDINPUT ki;
            [FieldOffset(4)]
            public MOUSEINPUT mi;
            [FieldOffset(4)]
            public HARDWAREINPUT hi;
        }

        /// <summary>
        /// Field order follows the Win32 keyboard input record: virtual key, scan code, flags,
        /// timestamp and extra info.
        /// </summary>
        public struct KEYBDINPUT
        {
            public Int16 wVk;
            public Int16 wScan;
            public Int32 dwFlags;
            public Int32 time;
            public IntPtr dwExtraInfo;
        }
        public struct MOUSEINPUT
        {
            public Int32 dx;
            public Int32 dy;
            public Int32 mouseData;
            public Int32 dwFlags;
            public Int32 time;
            public IntPtr dwExtraInfo;
        }
        public struct HARDWAREINPUT
        {
            public Int32 uMsg;
            public Int16 wParamL;
            public Int16 wParamH;
        }
        /// <summary>
        /// Returns how many events were inserted; 0 means the input was blocked.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint SendInput
    (
        uint nInputs,
        INPUT[] pInputs,
        int cbSize
    );
        public const int INPUT_KEYBOARD = 1;
        public const int KEYEVENTF_KEYUP = 0x0002;
        [DllImport("kernel32.dll")]
        public static extern int GetTickCount();//获取系统启动后的计数值
        
        /// <summary>
        /// 通过窗口名称和窗口类名，查找指定父窗口的子窗口
        /// </summary>
        /// <param name="hWndParent">父窗口的句柄</param>
        /// <param name="titleKeyWord">窗口名称关键字</param>
        /// <param name="winClassName">窗口类名</param>
        /// <param name="isVisible">是否可见，为null时不判断</param>
        private static void EnumChildWindows(IntPtr hWndParent, string titleKeyWord, string winClassName, bool? isVisible, Func<WindowInfo, bool> setWindowInfo)
        {
            // Adapts the raw callback to CheckWindow filtering; the lambda returns CheckWindow's
            // result, so setWindowInfo returning false stops the walk. The delegate only needs to
            // live for this call because the enumeration runs synchronously.
            EnumChildWindows(hWndParent, (hWnd, lpParam) => CheckWindow(hWnd, titleKeyWord, winClassName, isVisible, setWindowInfo), 0);
        }


        /// <summary>
        /// 通过窗口名称和窗口类名，查找桌面具有下列条件的窗口
        /// </summary>
        /// <param name="titleKeyWord">窗口名称关键字,传入空白字符串，是为不判断</param>
        /// <param name="winClassName">窗口类名，传入空白字符串，是为不判断</param>
        /// <param name="isVisible">是否可见</param>
        private static void FindDesktopWindowByNameAndClass(string titleKeyWord, string winClassName, bool isVisible, Func<WindowInfo, bool> setWindowInfo)
        {
            // Top-level counterpart: every window EnumWindows reports passes through CheckWindow
            // with a fixed visibility requirement.
            EnumWindows((hWnd, lParam) => CheckWindow(hWnd, titleKeyWord, winClassName, isVisible, setWindowInfo), 0);
        }

        /// <summary>
        /// Applies up to three filters in order, each returning true (keep enumerating) on a
        /// mismatch: visibility when isVisible is non-null, exact class name when winClassName is
        /// non-empty, then a title containing titleKeyWord when that is non-empty. A passing window
        /// is packed into WindowInfo, and the callback's result decides whether enumeration goes
        /// on.
        /// </summary>
        private static bool CheckWindow(IntPtr hWnd, string titleKeyWord, string winClassName, bool? isVisible, Func<WindowInfo, bool> setWindowInfo)
        {
            var nowVisible = IsWindowVisible(hWnd);
            if (isVisible != null && nowVisible != isVisible)
            {
                return true; // 可见状态不匹配
            }

            // One 256-character buffer serves both the class name and the title; each read
            // overwrites it, and a longer title is cut before the keyword test.
            StringBuilder sb = new StringBuilder(256);
            GetClassNameW(hWnd, sb, sb.Capacity);
            var nowWinClassName = sb.ToString();
            if (!string.IsNullOrEmpty(winClassName) && nowWinClassName != winClassName)
            {
                return true;	// 类名不匹配
            }

            GetWindowTextW(hWnd, sb, sb.Capacity);

            var nowTitleName = sb.ToString();
            // string.Contains is ordinal and case-sensitive.
            if (!string.IsNullOrEmpty(titleKeyWord) && !nowTitleName.Contains(titleKeyWord))
            {
                return true; //  名称不匹配
            }

            WindowInfo wnd = new WindowInfo();

            wnd.hWnd = hWnd;

            wnd.szWindowName = nowTitleName;

            wnd.szClassName = nowWinClassName;

            wnd.isVisible = nowVisible;

            return setWindowInfo(wnd);
        }

        /// <summary>
        /// 通过窗口名称和窗口类名，查找桌面具有下列条件的窗口
        /// </summary>
        /// <param name="titleKeyWord">窗口名称关键字,传入空白字符串，是为不判断</param>
        /// <param name="winClassName">窗口类名，传入空白字符串，是为不判断</param>
        /// <param name="isVisible">是否可见</param>
        private static WindowInfo[] FindDesktopWindowByNameAndClass(string titleKeyWord, string winClassName, bool isVisible)
        {
            // Collects every match by always returning true from the callback, in the order
            // EnumWindows reports them; the array is empty when nothing matches, so callers test
            // Length before taking element 0.
            List<WindowInfo> wndList = new List<WindowInfo>();

            FindDesktopWindowByNameAndClass(titleKeyWord, winClassName, isVisible, wnd =>
           {
               wndList.Add(wnd);
               return true;
           });

            return wndList.ToArray();
        }
        private static WindowInfo[] GetAllDesktopWindows()
        {
            // Unfiltered snapshot of every top-level window with title, class and visibility; here
            // the title is read before the class, the reverse of CheckWindow.
            List<WindowInfo> wndList = new List<WindowInfo>();

            //enum all desktop windows
            EnumWindows(delegate (IntPtr hWnd, int lParam)
            {
                var wnd = new WindowInfo();

                StringBuilder sb = new StringBuilder(256);

                wnd.hWnd = hWnd;
                GetWindowTextW(hWnd, sb, sb.Capacity);
                wnd.szWindowName = sb.ToString();

                GetClassNameW(hWnd, sb, sb.Capacity);
                wnd.szClassName = sb.ToString();

                wnd.isVisible = IsWindowVisible(wnd.hWnd);

                wndList.Add(wnd);

                return true;
            }, 0);

            return wndList.ToArray();
        }
        
        #endregion
        #region 修复PPT进程

        /// <summary>
        /// 修复PPT播放状态的方法
        /// </summary>
        /// <returns></returns>
        private static void PptRepair()
        {
            // Locates the PowerPoint executable and derives a version sign from its folder name.
            // It writes the matching .reg text from embedded resources and imports it silently
            // with regedit; every failure is swallowed.
            try
            {
                string pptpath = string.Empty;
                string pptdirectory = string.Empty;
                string pptsuitepath = string.Empty;
                string versionsign = string.Empty;
                string PPTRepairRegFileName = string.Empty;
                // Keeps the path of the last powerpnt process found; reading MainModule can throw,
                // which ends the whole repair through the outer catch.
                foreach (Process pProcess in Process.GetProcesses())
                {
                    if (pProcess.ProcessName.ToLower() == "powerpnt")
                    {
                        pptpath = pProcess.MainModule.FileName;
                    }
                }

                if (string.IsNullOrEmpty(pptpath))
                {
                    // Falls back to ApplicationHelper's lookup when no such process is running.
                    ApplicationHelper.TryGetSoftwarePath("powerpnt", out pptpath);
                }

                if (!string.IsNullOrEmpty(pptpath))
                {
                    // Example: for …\OfficeNN\POWERPNT.EXE the directory is …\OfficeNN,
                    // versionsign becomes "NN" and the suite path is that folder's parent. Both
                    // paths then get their backslashes doubled, as string values in .reg files
                    // escape them.
                    pptdirectory = Path.GetDirectoryName(pptpath);
                    string pptdirectorydirectory = Path.GetDirectoryName(pptdirectory);
                    versionsign = Path.GetFileName(pptdirectory);
                    versionsign = versionsign.Replace("Office", "");
                    //获取套件安装目录,将\替换为\\
                    pptsuitepath = pptdirectorydirectory.Replace("\\", "\\\\");
                    //将\替换为\\
                    pptdirectory = pptdirectory.Replace("\\", "\\\\");
                }

                string iStrsmallRegEditContent = string.Empty;

                // Signs 14 and 15 select fixed resource texts; any other sign fills the generic
                // template's {0}, {1} and {2} placeholders with the sign, the install folder and
                // the suite folder.
                if (versionsign == "14")
                {
                    iStrsmallRegEditContent = Resources._2010PPTRepair;
                }
                else if (versionsign == "15")
                {
                    LogHelper.Info("修复PPT2013");
                    iStrsmallRegEditContent = Resources._2013PPTRepair;
                }
                else
                {
                    iStrsmallRegEditContent = Resources.PPTRepair;
                    iStrsmallRegEditContent = iStrsmallRegEditContent.Replace("{0}", versionsign);
                    iStrsmallRegEditContent = iStrsmallRegEditContent.Replace("{1}", pptdirectory);
                    iStrsmallRegEditContent = iStrsmallRegEditContent.Replace("{2}", pptsuitepath);

                }

                // The .reg file sits in a fixed folder under the roaming application-data
                // directory; an old copy is deleted first so the append-mode writer starts from an
                // empty file.
                PPTRepairRegFileName = Path.Combine(string.Format("{0}\\ElleTia\\MicroLecturer\\SolreVia\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)), "PPTRepair.reg");
                //先判断当前目录有没有reg文件，有则删除
                if (File.Exists(PPTRepairRegFileName))
                {
                    File.Delete(PPTRepairRegFileName);
                }
                //休眠一下，避免线程阻塞
                Thread.Sleep(100);

                //生成新文档
                StreamWriter tReg = new StreamWriter(PPTRepairRegFileName, true, new UTF8Encoding(false));
                // Written as UTF-8 without a byte-order mark, then flushed and closed before
                // regedit reads the file.
                tReg.Write(iStrsmallRegEditContent);
                tReg.Flush();
                tReg.Close();
                Thread.Sleep(200);

                //生成REG文件并执行修改注册表命令

                if (File.Exists(PPTRepairRegFileName))
                {
                    // regedit /s imports without confirmation dialogs; Process.Start returns
                    // without waiting for the import to finish.
                    Process.Start("regedit.exe", "/s \"" + PPTRepairRegFileName + "\"");
                }

            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// 播放PPT移至播放窗口为前置窗口，并使用F5开始放映
        /// </summary>
        /// <returns></returns>
        public static bool StartPlay()
        {
            // Picks a main editing window through GetValidHwnd, Office listed first, and brings it
            // forward only when it is not already foreground. It then sends F5 to start the show.
            // Returns false when no main handle is set or something throws; true means F5 was
            // sent, not that a show started.
            try
            {
                //校正播放窗口
                var hWnd = GetValidHwnd(out bool isForeground, officePPTPlayWinMainHandle, wpsPPTWinMainHandle);

                if (hWnd == IntPtr.Zero) return false;

                if (!isForeground)
                {
                    // Activate, foreground, then show normal; SendKeys targets the foreground
                    // window, so this has to finish before F5.
                    SetActiveWindow(hWnd);
                    SetForegroundWindow(hWnd);
                    ShowWindow(hWnd, SW_SHOWNORMAL);
                }

                SendKeys.SendWait("{F5}");
                return true;
            }
            catch(Exception ex)
            {
                LogHelper.Info($"StartPlay播放异常参数重新播放##异常##{ex}");
                return false;
            }
        }
        /// <summary>
        /// 获取可用的MainHwnd，如果没有获取到则返回IntPtr.Zero,isForeground参数获取窗口是否为前景窗口
        /// </summary>
        /// <param name="isForeground"></param>
        /// <param name="mainHwnds"></param>
        /// <returns></returns>
        static IntPtr GetValidHwnd(out bool isForeground, params IntPtr[] mainHwnds)
        {
            // Returns the foreground handle if it is among the non-zero candidates, else the first
            // non-zero one. Example: candidates (0, 0x200) with foreground 0x300 filter to
            // [0x200], FirstOrDefault yields zero, and 0x200 is returned with isForeground false.
            // With no non-zero candidate it returns zero and isForeground stays true.
            isForeground = true;

            var handels = mainHwnds.Where(m => m != IntPtr.Zero).ToArray();

            if (!handels.Any()) return IntPtr.Zero;

            var foreHwnd = GetForegroundWindow();

            // FirstOrDefault yields IntPtr.Zero when nothing matches, which the next line reads as
            // "no foreground match".
            var validHwnd = handels.FirstOrDefault(m => m == foreHwnd);

            validHwnd = validHwnd == IntPtr.Zero ? handels.First() : validHwnd;

            isForeground = validHwnd == foreHwnd;

            return validHwnd;
        }

        /// <summary>
        /// 将Office或WPS主窗口置于前台，并使用F5开始放映
        /// </summary>
        /// <returns></returns>
        public static bool StartPlayOld()
        {
            try
            {
                // Acts only while no play handle is set; otherwise it logs that a show is already
                // running and still returns true.
                if (officePPTPlayWinHandle == IntPtr.Zero && wpsPPTWinPlayHandle == IntPtr.Zero)
                {
                    IntPtr foreHwnd = GetForegroundWindow();
                    bool isForeground = false;
                    if (foreHwnd == officePPTPlayWinMainHandle || wpsPPTWinMainHandle == foreHwnd)
                    {
                        isForeground = true;
                    }
                    // && binds tighter than ||, so Office is chosen when its main window is
                    // foreground, or when neither main window is foreground and an Office handle
                    // exists. Otherwise a WPS main window is used, and F5 is sent even if neither
                    // branch ran.
                    if (isForeground && foreHwnd == officePPTPlayWinMainHandle || !isForeground && officePPTPlayWinMainHandle != IntPtr.Zero)
                    {
                        LogHelper.Info("即将播放PPT###");
                        SetActiveWindow(officePPTPlayWinMainHandle);
                        SetForegroundWindow(officePPTPlayWinMainHandle);
                        ShowWindow(officePPTPlayWinMainHandle, 3);
                    }
                    else if (wpsPPTWinMainHandle != IntPtr.Zero)
                    {
                        LogHelper.Info("即将播放WPS");
                        SetActiveWindow(wpsPPTWinMainHandle);
                        SetForegroundWindow(wpsPPTWinMainHandle);
                        ShowWindow(wpsPPTWinMainHandle, SW_SHOWNORMAL);
                    }
                    SendKeys.SendWait("{F5}");
                }
                else
                {
                    LogHelper.Info("当前正在播放#");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info($"StartPlay播放异常参数重新播放##异常##{ex}");
                return false;
            }
            return true;
        }
    }
}
