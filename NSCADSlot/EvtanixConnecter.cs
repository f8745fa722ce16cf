/*
 * Runs a message server inside AutoCAD so that a remote client can query the drawing and run
 * commands in it, and adds commands to start and stop that server and to open a settings window.
 * The start command builds the server on a background thread, registering the message service and
 * RunCADCommand as the service's delegate. RunCADCommand reads the pending requests. It answers a
 * health check directly. Otherwise it sends the requested text to the current document and blocks
 * until the command-event handlers see that command finish and set the shared event. The static
 * fields carry this state between the commands, the delegate and the handlers.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using NSSynchronize;
using System;
using Autodesk.AutoCAD.Runtime;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;
using Autodesk.AutoCAD.ApplicationServices;
using CommunityToolkit.Mvvm.Messaging;
using static NSCADSlot.EvtanixConnecter.SettingWindowHolder;

namespace NSCADSlot
{
    public static class EvtanixConnecter
    {
        /// <summary>
        /// Starts unsignaled. Document_CommandEnded sets it, and RunCADCommand resets it after a
        /// successful wait, so each run begins unsignaled again.
        /// </summary>
        static ManualResetEvent eventCadCmdWorking = new ManualResetEvent(false);
        /// <summary>
        /// "Nothing" marks the idle state. The field holds the request text, then the global name
        /// seen by CommandWillStart, and returns to "Nothing" once that command ends.
        /// </summary>
        static string currentExecuteCommand = "Nothing";
        // The window is held apart, so that this class loads where WPF can't (Mono).
        internal static class SettingWindowHolder { internal static SettingWindow settingWindow=null; }
        // newly added for version 2.2.12.18, a singleton object for NSCommonMessageService ，it is to be registered as a singleton to the server
        static NSCommonMessageService _messageService;
        /// <summary>
        /// A non-null value is what EVTANIX treats as already started, and setting it to null marks
        /// the server as stopped.
        /// </summary>
        public static NSCommonMessageService MessageService
        {
            get { return _messageService; }
            set { _messageService = value; }
        }


        static Editor _editor;

        public static bool evtanixStarted = false;

        /// <summary>
        /// 2023-07-28 修复Gama连接一次具有耦合的问题
        /// </summary>
        [CommandMethod("MyGroup", "StartEVTANIX", "StartEVTANIXLocal",CommandFlags.Modal)]
        public static void EVTANIX()
        {
            /// 2023-07-28 修复Gama连接一次具有耦合的问题
            if(MessageService!= null)
                evtanixStarted = true;
            // The flag is also set from a non-null MessageService above, so a running service
            // always takes this branch.
            if (evtanixStarted)
            {
                Editor ed = CADBasic.GetEditor();
                ed.WriteMessage("Gama连接已启动,无需再次启动\n");
                return;
            }
            else
            {
                // A failure on the server thread is told on this, the main thread.
                SynchronizationContext mainThread = SynchronizationContext.Current;
                // Setup runs on its own thread so the command returns at once. The success message
                // below prints before setup completes, and a failure reports separately.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        MessageService = new NSCommonMessageService();
                        ServiceDelegate serviceDelegate = new ServiceDelegate(RunCADCommand);
                        MessageService.RegisterServiceDelegate(serviceDelegate);
                        NSSynchronizeServer.RegisterService(MessageService);
                        // portId is passed by reference, so whatever value it holds afterwards is
                        // the port handed to StartServer.
                        ServerMonitor.GetCurrentNonOccupiedPort("CAD", ref portId);
                        NSSynchronizeServer.StartServer((ushort)portId);
                    }
                    catch (System.Exception ex)
                    {
                        // Clearing both values lets StartEVTANIX be run again after a failure.
                        MessageService = null;
                        evtanixStarted = false;
                        mainThread.Post(_ => CADBasic.GetEditor().WriteMessage($"\nCAD连接未启动成功,An exception occurred: {ex.Message}"), null);
                    }
                });
                thread.Start();
                Editor ed1 = CADBasic.GetEditor();
                ed1.WriteMessage("Gama连接已启动\n");
            }
        }

        /// <summary>
        /// 2023-07-28 修复Gama连接一次具有耦合的问题
        /// </summary>
        [CommandMethod("MyGroup", "ShutDownEVTANIX", "ShutDownEVTANIXLocal", CommandFlags.Modal)]
        public static void ShutDownEVTANIX()
        {
            /// 2023-07-28 修复Gama连接一次具有耦合的问题
            if (MessageService == null)
                return;
            // The server is shut down while the service reference is still valid, and only then is
            // the reference cleared.
            MessageService.ShutDownEvtanixServer();
            MessageService = null;
            evtanixStarted = false;

            Editor ed = CADBasic.GetEditor();
            ed.WriteMessage("Gama连接已关闭\n");
        }


        /// <summary>
        /// 此方法用于模拟用户输入某个命令，比如LINE， ARC等
        ///</summary>
        public static void RunCADCommand()
        {
            // Only the first request is read here; any others in the list are not used by this
            // method.
            var requests = MessageService.GetRequests();
            //如果收到的是心跳依然要回心跳

            if (requests[0].RequestValue== "HealthCheck" )
            {
                // The reply reuses NSGeoMessage fields: Layer carries the document name, or an
                // empty string if it is null, and TextContent carries the product and release
                // version joined by a space.
                string filename = CADBasic.GetCurDoc().Name;
                string product = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.Product;
                string version = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.releaseMarketVersion;

                MessageService.AddMessageBuf(new NSGeoMessage() { GeoType = 10086, Layer = filename??"" , GeoBuf = "" , TextContent = product +" "+version });
                return;
            }

            currentExecuteCommand = requests[0].RequestValue;

            var currentDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument;
            var cmdInProcess = currentDoc.CommandInProgress;
            // If another command is running, the request is dropped with no reply and no wait.
            if (cmdInProcess != "")
            {
                return;
            }

            _editor = CADBasic.GetEditor();


            //侦听结束命令
            // The first command to start is the one sent; it ends under its global name.
            _editor.Document.CommandWillStart += Document_CommandWillStart;
            // One handler serves ended, cancelled and failed events, so any outcome releases the
            // wait.
            _editor.Document.CommandEnded += Document_CommandEnded;
            _editor.Document.CommandCancelled += Document_CommandEnded;
            _editor.Document.CommandFailed += Document_CommandEnded;
            //发送命令,注意这里是GAMA客户端给发过来的，如果直接用Editor.Command这种方法的话，GAMA会卡死的
            // use the command prompt string to protect current command
            _editor.Document.SendStringToExecute(currentExecuteCommand+"\n", true, false, false);

            //等待命令结束
            while (true)
            {
                // The caller blocks, waking every second, until the event is set. There is no exit
                // other than the signal.
                if (eventCadCmdWorking.WaitOne(1000))
                {
                    // Without this reset, the next call would see the event still set and return
                    // before its command ends.
                    eventCadCmdWorking.Reset();
                    return;
                }
            }
        }

        /// <summary>
        /// Detaches itself, so only the first command to start replaces the request text with its
        /// global name.
        /// </summary>
        private static void Document_CommandWillStart(object sender, CommandEventArgs e)
        {
            ((Document)sender).CommandWillStart -= Document_CommandWillStart;
            currentExecuteCommand = e.GlobalCommandName;
        }

        private static void Document_CommandEnded(object sender, CommandEventArgs e)
        {

            // The comparison ignores case. Events for other commands are ignored, and the handlers
            // stay attached until the matching command ends.
            if (e.GlobalCommandName.Equals(currentExecuteCommand, StringComparison.OrdinalIgnoreCase))
            {
                ((Document)sender).CommandEnded -= Document_CommandEnded;
                ((Document)sender).CommandCancelled -= Document_CommandEnded;
                ((Document)sender).CommandFailed -= Document_CommandEnded;
                eventCadCmdWorking.Set();
                currentExecuteCommand = "Nothing";
            }
        }


        //新增GAMA监控配置窗口
        [CommandMethod("MyGroup", "EvtanixSettingWindow", "EvtanixSettingWindow", CommandFlags.Modal)]
        public static void OpenWindow()
        {
            // Only one window is kept; minimizing and then restoring brings the existing one
            // forward instead of opening another.
            if (settingWindow != null)
            {
                settingWindow.WindowState = System.Windows.WindowState.Minimized;
                settingWindow.WindowState = System.Windows.WindowState.Normal;
                settingWindow.BringIntoView();
                return;
            }
            SettingWindowViewModel viewModel = new SettingWindowViewModel();
            settingWindow = new SettingWindow();
            settingWindow.DataContext = viewModel;
            // Clearing the field when the window closes lets the next call create a new window.
            settingWindow.Closed += (_, _) => { settingWindow = null; };
            settingWindow.Show();
        }

       


        /// <summary>
        /// The default port, used unless the by-reference call in EVTANIX changes it.
        /// </summary>
        public static int portId = 50051;


    }
}
