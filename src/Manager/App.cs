/*
 * Runs the add-in's core as a singleton that links the host application's slide show events with
 * an external helper process over a socket server. Initialize finds the install folder, reads
 * logging and version settings, starts the server, launches the helper executable, starts a
 * polling thread and hooks App_PPTEventChanged onto the event that Emit raises. Show events become
 * '::'-separated text messages sent to the helper. Messages from the helper are parsed in
 * event_receive to move slides, exit a show or switch a per-presentation dual-screen mode. Three
 * dictionaries keyed by presentation full name, a shared lock and a one-shot timer coordinate the
 * export of slide images as PNG files into a temp folder.
 */
using TaldeVia.Helper;
using TaldeVia.Interface;
using TaldeVia.Models;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Screen = System.Windows.Forms.Screen;

using Microsoft.Win32;
using System.Drawing;
using System.Timers;
using Microsoft.Office.Core;

namespace TaldeVia.Manager
{
    /// <summary>
    /// Implements IApp. All shared state lives on the single Instance, whose methods are entered
    /// from host event callbacks, the socket server callback, a one-shot timer and a polling
    /// thread.
    /// </summary>
    internal class App : TaldeVia.Interface.IApp
    {
        #region 变量
        /// <summary>
        /// Eagerly created singleton. Initialize must run on it before Emit, Log or the server are
        /// used, because logHelp, m_server and the event subscription are set up there.
        /// </summary>
        public static App Instance { get; } = new App();

        // 检查qt守护进程线程是否运行
        private bool checkQt = true;

        /// <summary>
        /// Install folder taken from the registry, or else the folder of this assembly. Initialize
        /// sets it once, and it is used to find the log folder, version.ini and the helper
        /// executable.
        /// </summary>
        public string AddinDir { get; private set; } = string.Empty;

        /// <summary>
        /// 关闭wps弹出助手的功能
        /// </summary>
        public int needHelper = 1;

        //是否是powerpoint
        private bool isPowerPnt = false;

        /// <summary>
        /// Default value that InitIniData replaces with the version entry from version.ini when
        /// that file has a versionInformation section.
        /// </summary>
        public string Version { get; private set; } = "8.3.2.20200220";
        //保存ppt的引用信息
        private ConcurrentDictionary<string, string> DoubleModelCache = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Export size per presentation full name. ComputeDestSize fills it when an extended
        /// dual-screen show starts, and it is removed at show end. Without an entry,
        /// CreateSlideImage uses the primary screen size.
        /// </summary>
        private ConcurrentDictionary<string, Size> DoubleModelScaleSizeCache = new ConcurrentDictionary<string, Size>();

        // pptFullName   singleInit
        private ConcurrentDictionary<string, bool> DoubleModelBlackScreenCache = new ConcurrentDictionary<string, bool>();

        // 保存准备界面的窗口大小
        private PpWindowState m_prepareWindowState = PpWindowState.ppWindowNormal;

        public IniConfig IniConfig { get; private set; }

        /// <summary>
        /// Temp folder for exported PNGs named Slide{index}.png. It is created or emptied at each
        /// show start and emptied again on Quit.
        /// </summary>
        private string copyFileDir = "C:\\ProgramData\\HiClass\\BravevioWPSHelper\\temp";

        /// <summary>
        /// Static, so the static DeleteFolder and the instance timer logic share one lock. It keeps
        /// the pending-name update in SlideShowNextSlide, the timer export and folder cleanup from
        /// interleaving. Monitor locks are reentrant, so DeleteFolder can recurse while it holds
        /// this lock.
        /// </summary>
        private static Object locker = new object();

        /// <summary>
        /// Logging switch read from the needlog ini value. Only the value 1 makes Log, Error and
        /// the unhandled-exception hook write anything.
        /// </summary>
        public int needLog = 0;
        /// <summary>
        /// ppt导出图片时，ppt的名称
        /// </summary>
        private string m_strPPTFullName;
        /// <summary>
        /// Debounce timer for lecture-mode exports. Each next-slide event stops and restarts it, so
        /// ElapsedEventHandler runs only after a 500 ms pause following the last slide change.
        /// </summary>
        private System.Timers.Timer m_slide2ImageTimer = new System.Timers.Timer(500);

        /// <summary>
        /// Mode IDs stored as the values of DoubleModelCache, which maps a presentation full name
        /// to its current mode. An entry exists only for shows that began in extended dual-screen
        /// mode, and it starts as m_Copy. event_receive detects these IDs by substring in the
        /// helper's message.
        /// </summary>
        private static readonly string m_Copy = "ID_ITEM_COPY";
        /// <summary>
        /// Lecture mode is the only mode that triggers slide image exports, through the timer,
        /// ModelChange and the polling thread.
        /// </summary>
        private static readonly string m_LnPage = "ID_ITEM_LNPAGE";
        private static readonly string m_Combine = "ID_ITEM_COMBINE";
        private static readonly string m_Board = "ID_ITEM_BOARD";
        #endregion

        #region 启动服务器
        /// <summary>
        /// Socket link to the helper. initStartServer creates it and routes its incoming messages
        /// to event_receive; Quit closes it.
        /// </summary>
        public TaldeVia.Helper.SServer m_server
        {
            get;
            private set;
        }
        #endregion

        #region 日志操作辅助
        /// <summary>
        /// Created in Initialize for the versioned folder under AddinDir. Log and Error use it only
        /// when needLog is 1, and needLog stays 0 until InitIniData runs.
        /// </summary>
        public TaldeVia.Helper.LogHelper logHelp { get; private set; }
        #endregion

        #region 事件
        /// <summary>
        /// Raised only through Emit. Initialize subscribes App_PPTEventChanged, which dispatches on
        /// the event ID.
        /// </summary>
        public event EventHandler<PPTEventArgs> PPTEventChanged;
        #endregion

        #region 属性


        /// <summary>
        /// Wraps the host's active presentation through NativePresentation.Use. It yields null, and
        /// logs, when there is no active presentation or the host call throws, so callers must
        /// check for null.
        /// </summary>
        public PresentationBase ActivePresentation
        {
            get
            {
                try
                {
                    var p = Globals.ThisAddIn.Application.ActivePresentation;
                    if (p != null)
                    {
                        return NativePresentation.Use(p);
                    }
                    else
                    {
                        Log("ActivePresentation = null");
                    }

                }
                catch (Exception ex)
                {
                    Log("ActivePresentation err:" + ex.Message);
                }
                return null;
            }
        }



        /// <summary>
        /// Wraps a given presentation the same way and turns any exception into a logged null.
        /// SlideShowBegin checks for that null before it calls Start.
        /// </summary>
        private PresentationBase AddReturnNPresentation(Presentation pre)
        {
            try
            {
                return NativePresentation.Use(pre);
            }
            catch (Exception ex)
            {
                Log("AddReturnNPresentation err:" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Looks up a wrapper by presentation full name; event_receive uses it for exitTeachMode.
        /// </summary>
        public PresentationBase GetPresentation(string name)
        {
            return NativePresentation.GetPres(name);
        }

        /// <summary>
        /// Unlike ActivePresentation, this passes the host result straight through, so any
        /// exception from the host reaches the caller.
        /// </summary>
        public INativePresentation GetPowerPoint()
        {
            return NativePresentation.Use(Globals.ThisAddIn.Application.ActivePresentation);
        }

        /// <summary>
        /// Native display configuration API. Only GetDisplayConfig uses it, to learn how the
        /// displays are arranged.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false)]
        private static extern int GetDisplayConfigBufferSizes([In] uint flags, out uint numPathArrayElements, out uint numModeArrayElements);

        [DllImport("user32.dll", SetLastError = false)]
        private static extern int QueryDisplayConfig([In] uint flags, ref uint numPathArrayElements, [In, Out] IntPtr pathArray, ref uint numModeArrayElements, [In, Out] IntPtr modeArray, ref DISPLAYCONFIG_TOPOLOGY_ID pCurrentTopologyId);
        /// <summary>
        /// QDC_ALL_PATHS is used to size the buffers, and QDC_DATABASE_CURRENT is the query flag
        /// passed to QueryDisplayConfig so that it reports the current topology ID.
        /// </summary>
        private const UInt32 QDC_ALL_PATHS = 0x00000001;
        private const int QDC_ONLY_ACTIVE_PATHS = 2;
        private const int QDC_DATABASE_CURRENT = 4;
        /// <summary>
        /// Byte sizes of one native path info record and one mode info record. They are multiplied
        /// by the counts from GetDisplayConfigBufferSizes to size the unmanaged buffers.
        /// </summary>
        private const UInt32 SIZE_OF_DISPLAYCONFIG_PATH_INFO = 72;
        private const UInt32 SIZE_OF_DISPLAYCONFIG_MODE_INFO = 64;
        private const UInt32 SDC_TOPOLOGY_INTERNAL = 0x00000001;
        private const UInt32 SDC_TOPOLOGY_CLONE = 0x00000002;
        private const UInt32 SDC_TOPOLOGY_EXTERNAL = 0x00000008;
        private const UInt32 SDC_TOPOLOGY_EXTEND = 0x00000004;

        /// <summary>
        /// Primary screen size in pixels, captured once at the end of Initialize. It is the default
        /// export size and the bound used by ComputeDestSize.
        /// </summary>
        private int ScreenWidth { get; set; }
        private int ScreenHeight { get; set; }

        /// <summary>
        /// Topology IDs as QueryDisplayConfig reports them. FORCE_UINT32 serves as the unknown
        /// result when the buffer size query fails.
        /// </summary>
        private enum DISPLAYCONFIG_TOPOLOGY_ID : int
        {
            DISPLAYCONFIG_TOPOLOGY_INTERNAL = 0x00000001,
            DISPLAYCONFIG_TOPOLOGY_CLONE = 0x00000002,
            DISPLAYCONFIG_TOPOLOGY_EXTEND = 0x00000004,

            DISPLAYCONFIG_TOPOLOGY_EXTERNAL = 0x00000008,
            DISPLAYCONFIG_TOPOLOGY_FORCE_UINT32 = 0x0FFFFFFF,
        }

        #endregion

        #region public method

        /// <summary>
        /// Order matters here. The folder and logger come first so later steps can log, and the ini
        /// must be read before needLog takes effect. The server must exist before the polling
        /// thread and the event handler send through it.
        /// </summary>
        public void Initialize()
        {
            AddinDir = GetAddinDir();
            // Unhandled exceptions anywhere in the app domain are logged when needLog is 1.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            string versionStr = GetVersionStr();
            // The versioned subfolder holds both the log output and version.ini.
            String dir = Path.Combine(AddinDir, versionStr);
            logHelp = new LogHelper(dir);
            // 初始化日志配置信息
            InitIniData(dir);
            Log("AddInPaiVsto start..........");

            // Sets isPowerPnt before any show event can branch on it.
            CheckAddInStyle();

            Log("initStartServer");

            initStartServer();

            Log("startQtProcess");

            startQtProcess();

            Log("qtThreadCheck");

            // Starts the polling thread, which runs until Quit clears checkQt.
            qtThreadCheck();

            //初始化幻灯片转换图片 定时器
            Log("initSlideTimer");
            initSlideTimer();
            PPTEventChanged += App_PPTEventChanged;
            // ComputeDestSize and CreateSlideImage use these values as the full-screen target.
            ScreenHeight = Screen.PrimaryScreen.Bounds.Height;
            ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
            Log("AddInPaiVsto end..........");
        }

        /// <summary>
        /// Runs once, 500 ms after the last next-slide event in lecture mode. It exports the slide
        /// before the current one; for example, on slide 6 it writes Slide5.png. It then clears the
        /// pending name, so a later tick does nothing. An empty name, a missing cache entry or any
        /// other mode means no export.
        /// </summary>
        private void ElapsedEventHandler(object sender, ElapsedEventArgs e)
        {
            Instance.Log("ElapsedEventHandler");
            lock (locker)
            {
                try
                {
                    if (!string.IsNullOrEmpty(m_strPPTFullName) && DoubleModelCache.ContainsKey(m_strPPTFullName) && DoubleModelCache[m_strPPTFullName] == m_LnPage)
                    {
                        // Any failure here, such as no stored window for the name, lands in the
                        // catch, which also clears the pending name.
                        SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(m_strPPTFullName);
                        int curIndex = Wn.View.Slide.SlideIndex;
                        CreateSlideImage(Wn.Presentation, curIndex - 1);
                        m_strPPTFullName = "";
                    }
                }
                catch (Exception ex)
                {
                    m_strPPTFullName = "";
                    Instance.Log("ElapsedEventHandler err:" + ex.Message);
                }
            }
        }
        private void initSlideTimer()
        {
            // With AutoReset false the timer is one-shot, so Stop and Start in the next-slide
            // handler restart the full interval rather than keep a repeating timer running.
            m_slide2ImageTimer.Elapsed += new System.Timers.ElapsedEventHandler(ElapsedEventHandler);
            m_slide2ImageTimer.AutoReset = false;
        }
        private void CheckAddInStyle()
        {
            // isPowerPnt becomes true only when the host process name is POWERPNT; every other
            // host takes the non-PowerPoint paths.
            var prcsName = Process.GetCurrentProcess().ProcessName;

            if (prcsName == "POWERPNT")
            {
                isPowerPnt = true;
            }
        }

        /// <summary>
        /// Central dispatcher for host events raised through Emit. e.Object is cast to the type
        /// that each event ID carries, so an object of the wrong type throws InvalidCastException.
        /// </summary>
        private void App_PPTEventChanged(object sender, PPTEventArgs e)
        {
            Log("App_PPTEventChanged\t" + sender.ToString() + "\t" + e.EventId.ToString());
            if (e.EventId == PPTEventId.SlideShowEnd)
            {//播放结束
                // Clearing the pending name first means a debounce timer that is still running
                // exports nothing after the show has ended.
                m_strPPTFullName = "";
                Presentation presentation = (Presentation)e.Object;
                // Restores the host window that hidePrepareWindow minimized before the caches are
                // cleaned up.
                showPrepareWindow(presentation);
                try
                {
                    NativePresentation.RemoveSlideShowWindow(presentation.FullName);

                    // Dropping the mode and size entries ends dual-screen handling for this file;
                    // a later show starts again in m_Copy.
                    DoubleModelCache.TryRemove(presentation.FullName, out _);
                    DoubleModelScaleSizeCache.TryRemove(presentation.FullName, out _);

                    m_server.send_Data("SlideShowEnd::" + presentation.FullName);
                }
                catch (Exception ex)
                {
                    Instance.Log("SlideRun err:" + ex.Message);

                }
            }
            else if (e.EventId == PPTEventId.SlideSelectionChanged)
            {//播放过程中切换了ppt页码
                SlideRange Sl = (SlideRange)e.Object;
                // Records the selected slide number against the active presentation's full name.
                NativePresentation.SetCurSlideNum(Sl.Application.ActivePresentation.FullName, Sl.SlideNumber);
            }
            else if (e.EventId == PPTEventId.SlideShowNextSlide)
            {
                SlideShowWindow Wn = (SlideShowWindow)e.Object;
                int curIndex = Wn.View.Slide.SlideIndex;
                // Only lecture mode exports images. The export is deferred to the timer, so quick
                // slide flips produce a single export.
                if (DoubleModelCache.ContainsKey(Wn.Presentation.FullName) && DoubleModelCache[Wn.Presentation.FullName] == m_LnPage)
                {
                    try
                    {
                        lock (locker)
                        {
                            m_strPPTFullName = Wn.Presentation.FullName;
                            m_slide2ImageTimer.Stop();
                            m_slide2ImageTimer.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        Instance.Log("ElapsedEventHandler err:" + ex.Message);
                        // If arming the timer throws, the previous slide is exported immediately
                        // instead.
                        CreateSlideImage(Wn.Presentation, curIndex - 1);
                    }
                }
                // Clearing this flag lets the polling thread send its last-slide image and
                // LnPageSlideChange again after this slide change.
                if (DoubleModelBlackScreenCache.ContainsKey(Wn.Presentation.FullName))
                {
                    DoubleModelBlackScreenCache.TryRemove(Wn.Presentation.FullName, out _);
                }
                // The index sent to the helper is zero-based: on slide 3 the message ends with
                // '::2'.
                m_server.send_Data("SlideSwitch::" + Wn.Presentation.FullName + "::" + (curIndex - 1).ToString());
            }
            else if (e.EventId == PPTEventId.SlideShowOnNext)
            {
                SlideShowWindow Wn = (SlideShowWindow)e.Object;
                // Next and previous clicks bring the host to the front when the conditions in
                // WpsSingleModelActivate hold.
                WpsSingleModelActivate(Wn);
            }
            else if (e.EventId == PPTEventId.SlideShowOnPrevious)
            {
                SlideShowWindow Wn = (SlideShowWindow)e.Object;
                WpsSingleModelActivate(Wn);
            }
            else if (e.EventId == PPTEventId.PresetationClose)
            {//页面关闭
                Presentation presentation = (Presentation)e.Object;
                // Drops the wrapper kept for the closed presentation.
                NativePresentation.Remove(presentation);
            }
            else if (e.EventId == PPTEventId.SlideShowBegin)
            {//「幻灯片放映开始」
             //清空缓存文件夹
                if (!Directory.Exists(copyFileDir))
                {
                    // Images are keyed only by slide index. The folder must therefore be empty at
                    // each show start, or a Slide{n}.png from an earlier show would be reused.
                    Directory.CreateDirectory(copyFileDir);
                }
                else
                {
                    DeleteFolder(copyFileDir);
                }
                SlideShowWindow Wn = (SlideShowWindow)e.Object;
                Log("App_PPTEventChanged\tSlideShowBegin:" + Wn.HWND.ToString() + Wn.Parent + Wn.IsFullScreen.ToString());
                if (!isPowerPnt)
                {
                    // This activation runs before the cache entry below is added, so with several
                    // screens a non-PowerPoint host window is brought forward.
                    WpsSingleModelActivate(Wn);
                }
                else
                {
                    // In PowerPoint a non-full-screen window (IsFullScreen msoFalse) means presenter
                    // view; such a begin event is ignored, and nothing is cached or sent to the
                    // helper.
                    if (Wn.IsFullScreen == MsoTriState.msoFalse)
                    {
                        return;
                    }
                }

                //检查当前是不是双屏 return 1 单屏 return 2双屏
                int screenStatus = CheckScreenStatus(Wn);

                // Stores the window so that later helper messages, the timer and the polling
                // thread can find it by full name.
                NativePresentation.SetSlideShowWindow(Wn.Presentation.FullName, Wn);

                int curIndex = Wn.View.Slide.SlideIndex;

                // Format is 'SlideShowBegin::name::count-current::status'. For example, a 20-slide
                // file starting on slide 1 on extended screens gives '...::20-1::2'. Unlike
                // SlideSwitch, the current index here is one-based.
                String str = "SlideShowBegin::" + Wn.Presentation.FullName + "::" + Wn.Presentation.Slides.Count.ToString() + "-" + curIndex.ToString()
                    + "::" + screenStatus.ToString();

                m_server.send_Data(str);

                // Start and SlideShow.Activate run only when wrapping succeeds; a null wrapper
                // skips both.
                var pr = AddReturnNPresentation(Wn.Presentation);
                if (pr != null)
                {
                    pr.Start();
                    pr.SlideShow.Activate();
                }

                // TryAdd keeps any mode already stored for this name, so only a fresh entry starts
                // in copy mode.
                if (screenStatus == 2)
                {//双屏
                 //记录页面对应的模式 开始放映之前设置为副屏模式
                    DoubleModelCache.TryAdd(Wn.Presentation.FullName, m_Copy);

                    // 双屏时记录比例
                    // Height/width ratio, e.g. a 960x540 slide gives 0.5625.
                    float rate = Wn.Presentation.PageSetup.SlideHeight / Wn.Presentation.PageSetup.SlideWidth;
                    // CreateSlideImage exports this presentation's slides at this size.
                    DoubleModelScaleSizeCache[Wn.Presentation.FullName] = ComputeDestSize(rate);
                }
            }
        }

        /// <summary>
        /// Fits a slide with height/width ratio scale inside the screen. It first tries the full
        /// screen height, then the full screen width, and otherwise uses the whole screen. On
        /// 1920x1080, scale 0.75 gives 1080/0.75 = 1440 wide, so 1440x1080. Scale 0.4 gives 2700,
        /// which is too wide, so the height becomes 1920*0.4 = 768 and the result is 1920x768.
        /// </summary>
        private Size ComputeDestSize(float scale)
        {
            Size rect = new Size();
            try
            {
                /*得到按照高度等比换算的宽度*/
                int convertedWidth = (int)(ScreenHeight / scale);
                if (convertedWidth <= ScreenWidth)
                {
                    /*按照高度等比换算区域适合屏幕*/
                    rect.Height = ScreenHeight;
                    rect.Width = convertedWidth;
                }
                else
                {
                    /*按照宽度等比换算的高度*/
                    int convertedHeight = (int)(ScreenWidth * scale);
                    if (convertedHeight <= ScreenHeight)
                    {
                        /*按照宽度等比换算区域适合屏幕*/
                        rect.Height = convertedHeight;
                        rect.Width = ScreenWidth;
                    }
                    else /*都不适合*/
                    {
                        rect.Height = ScreenHeight;
                        rect.Width = ScreenWidth;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception falls back to the full screen size.
                rect.Height = ScreenHeight;
                rect.Width = ScreenWidth;
                Instance.Log("ComputeDestSize err:" + ex.Message);
            }
            return rect;
        }

        /// <summary>
        /// Writes only when logging is on; an ExceptionObject that is not an Exception is passed on
        /// as null.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (needLog == 1)
            {
                logHelp.Logger.Error("UnhandledException", e.ExceptionObject as Exception);
            }
        }

        /// <summary>
        /// Debug-level logging. It does nothing when needLog is not 1, including before InitIniData
        /// has set it.
        /// </summary>
        public void Log(string message)
        {
            if (needLog == 1)
            {
                logHelp.Logger.Debug(message);
            }
        }

        public void Error(Exception e)
        {
            if (needLog == 1)
            {
                logHelp.Logger.Error(e);
            }
        }

        /// <summary>
        /// Invokes the event directly, so it depends on Initialize having attached
        /// App_PPTEventChanged. Handlers run synchronously on the caller's thread.
        /// </summary>
        public void Emit(PPTEventId eventId, object obj = null)
        {
            PPTEventChanged(this, new PPTEventArgs(eventId, obj));
        }

        /// <summary>
        /// Shutdown order: stop the polling loop, close the socket, kill the helper processes, then
        /// empty the image folder.
        /// </summary>
        public void Quit()
        {
            Log("AddIn_Shutdown.....");
            checkQt = false;
            m_server.close_Socket();
            //强制删除一些进程，但最好是他自己不出问题关闭。
            shutDownQuit();
            DeleteFolder(copyFileDir);
        }
        private void shutDownQuit()
        {
            Log("shutDownQuit start.....");
            // Kills every process with the helper's name, not only the one this add-in started.
            Process[] processes = Process.GetProcessesByName("BravevioAddIn");
            for (int i = 0; i < processes.Count(); i++)
            {
                processes[i].Kill();
                Log("kill BravevioAddIn...");
            }

            Log("shutDownQuit end.....");
        }

        #endregion

        #region private method

        /// <summary>
        /// Deletes the contents of dir but keeps dir itself. Read-only files are reset to Normal
        /// first, because File.Delete rejects them. Subfolders that hold files are emptied
        /// recursively before Directory.Delete. The first exception ends the whole pass and is only
        /// logged.
        /// </summary>
        public static void DeleteFolder(string dir)
        {
            try
            {
                lock (locker)
                {
                    foreach (string d in Directory.GetFileSystemEntries(dir))
                    {
                        if (File.Exists(d))
                        {
                            FileInfo fi = new FileInfo(d);
                            if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                                fi.Attributes = FileAttributes.Normal;
                            File.Delete(d);//直接删除其中的文件                       
                        }
                        else
                        {
                            DirectoryInfo d1 = new DirectoryInfo(d);
                            if (d1.GetFiles().Length != 0)
                            {
                                DeleteFolder(d1.FullName);////递归删除子文件夹
                            }
                            Directory.Delete(d);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Instance.Log("DeleteFolder err:" + ex.Message);
            }
        }
        /// <summary>
        /// Reads version.ini from the versioned folder. Without the file, all defaults stay and
        /// IniConfig remains null.
        /// </summary>
        private void InitIniData(string path)
        {
            try
            {
                path = Path.Combine(path, "version.ini");
                if (File.Exists(path))
                {
                    var parser = new IniParser.FileIniDataParser();

                    var ini = parser.ReadFile(path);
                    IniConfig = new IniConfig();

                    var data = ini["versionInformation"];
                    if (data != null)
                    {
                        Version = data["version"];
                        IniConfig.Copyright = data["copyright"];
                        IniConfig.Period = data["period"];

                        int result = 0;
                        // needHelper changes only when the value parses; a missing or malformed
                        // value keeps the default of 1.
                        if (int.TryParse(data["needhelper"], out result))
                        {
                            needHelper = result;
                        }
                    }

                    var Logdata = ini["Log"];
                    if (Logdata != null)
                    {
                        // int.Parse throws on a missing or non-numeric needlog. The catch then
                        // passes the exception to Error, which writes only if needLog is already
                        // 1.
                        needLog = int.Parse(Logdata["needlog"]);
                    }
                }
                else
                {
                    Log("not exists:" + path);
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }
        /// <summary>
        /// Same kill loop as shutDownQuit; ClearLastQtExe calls it before a launch.
        /// </summary>
        private void killProcess()
        {
            Process[] processes = Process.GetProcessesByName("BravevioAddIn");
            for (int i = 0; i < processes.Count(); i++)
            {
                processes[i].Kill();
                Log("killProcess->kill BravevioAddIn...");
            }
        }
        /// <summary>
        /// Kills leftover helper processes only when exactly one host process exists across both
        /// process names, for example 1 POWERPNT and 0 wpp. When a second host is running, the
        /// helpers are left alone.
        /// </summary>
        private void ClearLastQtExe()
        {
            Process[] processes = Process.GetProcessesByName("POWERPNT");
            Process[] processeswpp = Process.GetProcessesByName("wpp");
            Log(processes.Count().ToString() + processeswpp.Count().ToString());
            if (processes.Count() + processeswpp.Count() == 1)
            {
                // 这是大前提
                killProcess();
            }
        }
        /// <summary>
        /// Looks for the helper executable in three places, in order: the current directory,
        /// AddinDir, then the versioned subfolder under a different file name. The first one found
        /// is started; if none exists, nothing happens.
        /// </summary>
        private void startQtProcess()
        {
            ClearLastQtExe();

            var instancepath = Path.Combine(Environment.CurrentDirectory, "BravevioAddIn.exe");
            Log(instancepath);
            if (!File.Exists(instancepath))
            {
                instancepath = GetAddinDir();
                instancepath = Path.Combine(instancepath, "BravevioAddIn.exe");
            }
            if (!File.Exists(instancepath))
            {
                instancepath = GetAddinDir();
                String versionStr = GetVersionStr();
                instancepath = Path.Combine(instancepath, versionStr, "HiteAddIn.exe");
            }
            if (File.Exists(instancepath))
            {
                var process = new Process
                {
                    StartInfo = { FileName = instancepath }
                };
                var result = process.Start();
                Log("start:" + instancepath + " res:" + result.ToString());
                return;
            }
        }
        /// <summary>
        /// Polling loop on the thread from qtThreadCheck. Every 300 ms it calls
        /// DoubleScreenShowDoneOperate, until Quit sets checkQt to false.
        /// </summary>
        private void restartQtProcess()
        {
            while (checkQt)
            {
                DoubleScreenShowDoneOperate();
                Thread.Sleep(300);
            }
        }
        //双屏显示加载完成
        private void DoubleScreenShowDoneOperate()
        {
            try
            {
                // Full name reported as done displaying on the second screen. It is acted on only
                // in lecture mode, and only once until a slide change clears its flag in
                // DoubleModelBlackScreenCache.
                string doubleScreenShowDone = NativePresentation.GetDoubleScreenShowDone();
                if (!DoubleModelBlackScreenCache.ContainsKey(doubleScreenShowDone) && !string.IsNullOrEmpty(doubleScreenShowDone) && DoubleModelCache.ContainsKey(doubleScreenShowDone) && DoubleModelCache[doubleScreenShowDone] == m_LnPage)
                {
                    SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(doubleScreenShowDone);
                    // Exports the last slide (for example, Slide20.png for a 20-slide file), then
                    // notifies the helper.
                    CreateSlideImage(Wn.Presentation, Wn.Presentation.Slides.Count);
                    m_server.send_Data("LnPageSlideChange::" + Wn.Presentation.FullName);

                    // The flag is set last, so a failure before this point lets the next poll
                    // retry.
                    DoubleModelBlackScreenCache.TryAdd(Wn.Presentation.FullName, true);
                }
            }
            catch (Exception ex)
            {
                Log("DoubleScreenShowDoneOperate" + ex.Message);
            }

        }
        /// <summary>
        /// 获取加载项安装路径
        /// 以注册表为准
        /// 如果注册表没安装则返回加载项安装目录
        /// 如果两个都没有所以为空，这种情况忽略(认为此加载项没有安装)
        /// </summary>
        /// <returns></returns>
        private string GetAddinDir()
        {
            String dir = string.Empty;
            string valueName = "InstallPath";
            // InstallPath is read from the 32-bit registry view under HKLM. A missing key, a
            // missing value or an empty string falls back to the assembly's folder.
            RegistryKey key2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\HiClass\BravevioWPSHelper");
            if (key2 != null && key2.GetValue(valueName) != null)
            {
                dir = (string)key2.GetValue(valueName);
            }
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            return dir;
        }
        /// <summary>
        /// 获取注册表里的版本信息
        /// </summary>
        /// <returns></returns>
        private String GetVersionStr()
        {
            String strReturn = string.Empty;
            string valueName = "CurrentVersion";
            // Same registry key as GetAddinDir, here read for CurrentVersion, which names the
            // versioned subfolder.
            RegistryKey key2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\HiClass\BravevioWPSHelper");
            if (key2 != null && key2.GetValue(valueName) != null)
            {
                strReturn = (string)key2.GetValue(valueName);
            }
            // Without the registry value this yields only the prefix "BravevioWPSHelper_".
            return "BravevioWPSHelper_" + strReturn;
        }
        private void initStartServer()
        {
            m_server = new SServer();
            // Every message the server raises through myevent is handled by event_receive.
            m_server.myevent += event_receive;
            m_server.StartServer();
            Log("server start");
        }
        /// <summary>
        /// Parses 'name::style[::arg]' from the helper. For example, 'C:\a.pptx::slideNext' gives
        /// the name 'C:\a.pptx' and the style 'slideNext'. Empty parts are dropped, and with fewer
        /// than two parts both values stay empty. After the named commands, the style is also
        /// checked for a mode ID and for a slide number.
        /// </summary>
        private void event_receive(string eventStyle)
        {
            string pptFullName = "";
            string strStyle = "";
            string[] strArray = new string[1] { "::" };
            string[] array = eventStyle.Split(strArray, StringSplitOptions.RemoveEmptyEntries);
            if (eventStyle.Contains("::") && array.Count() >= 2)
            {
                pptFullName = array[0];
                strStyle = array[1];
            }
            Instance.Log("event_receive:" + eventStyle + "\tstrStyle:" + strStyle + "\tpptFullName:" + pptFullName);
            if (strStyle == "exitTeachMode")
            {
                try
                {
                    //退出放映
                    var pre = GetPresentation(pptFullName);
                    // The null-conditional call makes an unknown name do nothing.
                    pre?.SlideShow.SlideExit();
                }
                catch (Exception ex)
                {
                    Instance.Log("exitTeachMode err:" + ex.Message);
                }
            }
            else if (strStyle == "slidePrev")
            {
                //上一页
                try
                {
                    // Activation failure is caught and logged on its own, so the step to the
                    // previous slide still runs.
                    SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(pptFullName);
                    WpsSingleModelActivate(Wn);
                    try
                    {
                        if (Wn != null)
                        {
                            Wn.Activate();
                        }
                    }
                    catch (Exception ex)
                    {
                        Instance.Log("slidePrev activate error:" + ex.Message);
                    }
                    if (Wn != null)
                    {
                        Wn.View.Previous();
                    }
                }
                catch (Exception ex)
                {
                    Instance.Log("slidePrev err:" + ex.Message);
                }
            }
            else if (strStyle == "slideNext")
            {
                //下一页
                try
                {
                    // Same sequence as slidePrev but steps forward; a null window skips both
                    // activation and the step.
                    SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(pptFullName);
                    WpsSingleModelActivate(Wn);
                    try
                    {
                        if (Wn != null)
                        {
                            Wn.Activate();
                        }
                    }
                    catch (Exception ex)
                    {
                        Instance.Log("slidePrev activate error:" + ex.Message);
                    }
                    if (Wn != null)
                    {
                        Wn.View.Next();
                    }

                }
                catch (Exception ex)
                {
                    Instance.Log("slideNext err:" + ex.Message);
                }
            }
            else if (strStyle == "refresh")
            {
                SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(pptFullName);
                if (Wn != null)
                {
                    int curIndex = Wn.View.Slide.SlideIndex;
                    // Going to the current slide with ResetSlide true restarts that slide,
                    // redrawing the current page.
                    Wn.View.GotoSlide(curIndex, MsoTriState.msoTrue);
                }
            }
            else if (strStyle == "active")
            {
                SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(pptFullName);
                try
                {
                    if (Wn != null)
                    {
                        Wn.Activate();
                    }
                }
                catch (Exception ex)
                {
                    Log("active:" + ex.Message);
                }
            }
            else if (strStyle == "image" && array.Count() > 2)
            {
                // 'name::image::N' exports slide N+1 as Slide{N+1}.png and replies
                // 'image::name::N' with the same zero-based N. For example, N=2 writes Slide3.png.
                SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(pptFullName);
                if (Wn != null)
                {
                    CreateSlideImage(Wn.Presentation, Convert.ToInt32(array[2]) + 1);
                    m_server.send_Data("image::" + Wn.Presentation.FullName + "::" + array[2]);
                }
            }

            // Mode switches apply only to presentations already tracked as dual-screen. The checks
            // run in the order copy, lecture, combine, board, and the first substring match wins.
            if (DoubleModelCache.ContainsKey(pptFullName))
            {
                if (strStyle.Contains(m_Copy))
                {//复制
                    DoubleModelCache[pptFullName] = m_Copy;
                }
                else if (strStyle.Contains(m_LnPage))
                {//讲课
                    DoubleModelCache[pptFullName] = m_LnPage;
                    // Entering lecture mode exports the previous slide at once, instead of waiting
                    // for the next slide change.
                    ModelChange(pptFullName);

                }
                else if (strStyle.Contains(m_Combine))
                {//拼接
                    DoubleModelCache[pptFullName] = m_Combine;
                }
                else if (strStyle.Contains(m_Board))
                {//白板
                    DoubleModelCache[pptFullName] = m_Board;
                }
            }


            // A purely numeric style is a zero-based slide index: '4' goes to slide 5, and only
            // when the file has at least 5 slides. A null window leaves cont null, which skips the
            // move.
            int index = 1;
            if (Int32.TryParse(strStyle, out index))
            {
                //切换当前页码
                SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(pptFullName);
                WpsSingleModelActivate(Wn);
                var cont = Wn?.Presentation.Slides.Count;
                if (cont != null && index + 1 <= cont)
                {
                    if (Wn != null)
                    {
                        Wn.Activate();
                    }
                    if (Wn != null)
                    {
                        Wn.View.GotoSlide(index + 1, MsoTriState.msoTrue);
                    }
                }
            }
        }

        /// <summary>
        /// 如果当前是多屏、不是powerpoint且未记录双屏模式，那么置顶wps窗口。
        /// </summary>
        /// <param name="Wn"></param>
        private void WpsSingleModelActivate(SlideShowWindow Wn)
        {
            // Wn is checked first, so a null name never reaches ContainsKey, which would throw on
            // a null key.
            var pptName = Wn?.Presentation.FullName;
            if (Wn != null && !isPowerPnt && !DoubleModelCache.ContainsKey(pptName) && Screen.AllScreens.Count() > 1)
            {
                Wn.Application.Activate();
            }
        }
        /// <summary>
        /// Exports the slide before the current one right away. On slide 1 the index 0 is clamped
        /// to slide 1, but the file is named Slide0.png, and the show is then moved to slide 2.
        /// </summary>
        private void ModelChange(string pptFullName)
        {
            try
            {
                if (DoubleModelCache[pptFullName] == m_LnPage)
                {
                    SlideShowWindow Wn = NativePresentation.GetSlideShowWindow(pptFullName);

                    int curIndex = Wn.View.Slide.SlideIndex;
                    CreateSlideImage(Wn.Presentation, curIndex - 1);

                    // 解决第一页切换讲课的问题
                    if (curIndex == 1)
                    {
                        try
                        {
                            if (Wn != null)
                            {
                                Wn.Activate();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log("ModelChange" + ex.Message);
                        }
                        if (Wn != null)
                        {
                            Wn.View.GotoSlide(2, MsoTriState.msoTrue);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Instance.Log("ModelChange err:" + ex.Message);
            }
        }
        private void qtThreadCheck()
        {
            // A new Thread is a foreground thread by default, so the loop must end through checkQt
            // for the process to be able to exit.
            var thr = new Thread(restartQtProcess);
            thr.Start();
        }
        /// <summary>
        /// 双屏扩展模式返回2，其余（单屏、演讲者模式）返回1
        /// </summary>
        /// <param name="wn"></param>
        /// <returns></returns>
        private int CheckScreenStatus(SlideShowWindow wn)
        {
            if (Screen.AllScreens.Count() == 2)
            {
                var isUsePresetModel = wn.Presentation.SlideShowSettings.ShowPresenterView;
                Log("CheckScreenStatus:" + wn.Presentation.FullName + " state:" + isUsePresetModel.ToString());
                if (isUsePresetModel != MsoTriState.msoTrue)
                {                                           // -1表示是，0表示否
                    if (GetDisplayConfig() == DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_EXTEND)
                    {
                        Log("CheckScreenStatus:" + wn.Presentation.FullName + " doubleScreen");
                        hidePrepareWindow(wn);
                        return 2;//双屏
                    }
                }
                else
                {
                    if (!isPowerPnt)
                    {
                        return 1;//单屏切换演讲者模式
                    }
                    /*
                     * ppt 演讲者模式时，此时 IsFullScreen 为  0 ，只有在切换按钮退出这个模式时才是 -1
                     * 由此可知重复演讲者模式它并不会执行 begin 事件，同wps不一样。
                     * 
                     * 故此处判断 IsFullScreen  当不是全屏次值为 0 时直接返回，不再做操作
                     * */
                }

            }
            hidePrepareWindow(wn);
            Log("CheckScreenStatus:" + wn.Presentation.FullName + " singleScreen");
            return 1;//单屏
        }
        /// <summary>
        /// index is the one-based slide number. Values below 1 export slide 1, while the file keeps
        /// the raw index, as in Slide0.png. An existing file is kept, so each slide is exported at
        /// most once per show; export errors are only logged.
        /// </summary>
        private void CreateSlideImage(Presentation presentation, int index)
        {
            var strPath = Path.Combine(copyFileDir, $"Slide{index}.png");
            if (!File.Exists(strPath))
            {
                int width = ScreenWidth;
                int height = ScreenHeight;
                if (DoubleModelScaleSizeCache.ContainsKey(presentation.FullName))
                {
                    var tmpSize = DoubleModelScaleSizeCache[presentation.FullName];
                    width = tmpSize.Width;
                    height = tmpSize.Height;
                }
                try
                {
                    presentation.Slides[index < 1 ? 1 : index].Export(strPath, "png", width, height);
                }
                catch (Exception ex)
                {
                    Log("CreateSlideImage Slide.Export:" + ex.Message + ex.ToString());
                }

            }

        }
        /// <summary>
        /// Returns the topology ID written by QueryDisplayConfig, or FORCE_UINT32 when the size
        /// query fails. The buffers are scratch space for the call and are freed right after; for
        /// example, 2 paths need 2*72 = 144 bytes.
        /// </summary>
        private DISPLAYCONFIG_TOPOLOGY_ID GetDisplayConfig()
        {
            UInt32 numPathArrayElements = 0;
            UInt32 numModeArrayElements = 0;
            IntPtr pathInfoArray = System.IntPtr.Zero;
            IntPtr modeInfoArray = System.IntPtr.Zero;
            DISPLAYCONFIG_TOPOLOGY_ID topID = DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_FORCE_UINT32;

            if (GetDisplayConfigBufferSizes(QDC_ALL_PATHS, out numPathArrayElements, out numModeArrayElements) != 0)
            {
                return topID;
            }

            pathInfoArray = Marshal.AllocHGlobal((int)numPathArrayElements * (int)SIZE_OF_DISPLAYCONFIG_PATH_INFO);
            modeInfoArray = Marshal.AllocHGlobal((int)numModeArrayElements * (int)SIZE_OF_DISPLAYCONFIG_MODE_INFO);

            QueryDisplayConfig(QDC_DATABASE_CURRENT, ref numPathArrayElements, pathInfoArray, ref numModeArrayElements, modeInfoArray, ref topID);

            Marshal.FreeHGlobal(pathInfoArray);
            Marshal.FreeHGlobal(modeInfoArray);
            return topID;


        }
        /// <summary>
        /// Acts only in PowerPoint: it saves the current window state for showPrepareWindow and
        /// minimizes the main window for the show.
        /// </summary>
        private void hidePrepareWindow(SlideShowWindow Wn)
        {
            try
            {
                if (isPowerPnt)
                {
                    Log("hidePrepareWindow:" + Wn.Presentation.Application.WindowState.ToString() + Wn.Presentation.Application.HWND.ToString());
                    m_prepareWindowState = Wn.Presentation.Application.WindowState;
                    Wn.Presentation.Application.WindowState = PpWindowState.ppWindowMinimized;
                }
            }
            catch (Exception ex)
            {
                Instance.Log("hidePrepareWindow:" + ex.Message);
            }

        }
        /// <summary>
        /// Restores the saved state only if the window is still minimized. A saved state that was
        /// itself minimized becomes maximized instead, so the window comes back into view.
        /// </summary>
        private void showPrepareWindow(Presentation pre)
        {
            try
            {
                if (pre.Application.WindowState == PpWindowState.ppWindowMinimized)
                {
                    if (m_prepareWindowState != PpWindowState.ppWindowMinimized)
                    {
                        pre.Application.WindowState = m_prepareWindowState;
                    }
                    else
                    {
                        pre.Application.WindowState = PpWindowState.ppWindowMaximized;
                    }
                }
                else
                {
                    Instance.Log("showPrepareWindow\t" + pre.Application.WindowState.ToString());
                }
            }
            catch (Exception ex)
            {
                Instance.Log("showPrepareWindow\t" + ex.Message);
            }
        }

        #endregion
    }

}
