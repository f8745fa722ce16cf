/*
 * Drives the CAD plug-in through its host. Host loads the plug-in assembly once, in its static
 * constructor, and its Type method feeds command strings to the active document and returns what
 * they print. The tests check the registered commands, the toolbar and menu those commands build,
 * and the message server on port 50051 that StartEVTANIX opens and ShutDownEVTANIX closes. They
 * also cover remote commands run through the document's queue, a ribbon button and the settings
 * view model.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using NSCADSlot;
using NSSynchronize;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plug-in as the example host loads it, once for all tests.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so Doc is read before
        /// the plug-in is loaded.
        /// </summary>
        public static readonly Document Doc = Application.DocumentManager.MdiActiveDocument;

        static Host()
        {
            // Loading the assembly that holds RibbonUI is what registers the plug-in's commands,
            // which the tests then find in Document.Commands.
            CadHost.Program.Load(typeof(RibbonUI).Assembly.Location);
        }

        /// <summary>
        /// Types the commands and runs them on this thread, the host's main thread; returns what the
        /// command line shows.
        /// </summary>
        public static string Type(string commands)
        {
            var screen = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is swapped out so the command line text can be returned. The finally
            // block restores it even when a command throws, so later tests print normally.
            Console.SetOut(screen);
            try
            {
                // SendStringToExecute only queues the text, so the loop keeps running queued
                // commands, waiting 200 ms each time, until none are left.
                Doc.SendStringToExecute(commands, true, false, true);
                while (Doc.RunNextCommand(200))
                {
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            return screen.ToString();
        }

        /// <summary>
        /// The synchronize tests show that creating a client returns null when no server is on the
        /// port or when its health check answer has the wrong type.
        /// </summary>
        public static bool CadAnswers(ushort port) => NSCommonMessageClient.CreateClientIfNotExist(port) != null;

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times with 50 ms pauses, about five seconds, then asserts, so a
            // condition that never turns true fails the test instead of passing silently.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }

    public class PluginTests
    {
        [Fact]
        public void LoadRegistersCommandsAndTheyBuildToolbarAndMenu()
        {
            // Commands maps a local name to a pair of the command name and its action, as the
            // probe registrations below also show.
            Assert.Equal("StartEVTANIX", Document.Commands["StartEVTANIXLocal"].Key);
            Assert.Contains("EvtanixSettingWindow", Document.Commands.Keys);
            var acad = (AcadApplication)Application.AcadApplication;

            string screen = Host.Type("EvtanixToolBar EvtanixMenu\n");
            // Both commands together build a toolbar named "001" in the ACAD group, docked right
            // with two buttons. Each macro ends in a space, which submits the command when the
            // button is clicked.
            AcadToolbar toolbar = acad.MenuGroups.Item("ACAD").Toolbars.Single(t => t.Name == "001");
            Assert.Equal((true, AcToolbarDockStatus.acToolbarDockRight, 2), (toolbar.Visible, toolbar.DockStatus, toolbar.Count));
            Assert.Equal(new[] { "StartEvtanix ", "EvtanixSettingWindow " }, new[] { toolbar.Item(0).Macro, toolbar.Item(1).Macro });
            Assert.EndsWith("EvtanixIcon.bmp", toolbar.Item(0).SmallIconName);

            AcadPopupMenu menu = acad.MenuBar.Last();
            Assert.Equal("EVTANIX", menu.Name);
            // Two of the five menu entries are separators.
            Assert.Equal(new[] { "启动Gama", "关闭Gama", "--", "遥控设置", "--" }, Enumerable.Range(0, menu.Count).Select(i => menu.Item(i).Label));
            Assert.Contains("[menu bar: File | Edit | View | EVTANIX", screen);
        }

        [Fact]
        public void ServerStartsAnswersRunsRemoteCommandsAndShutsDown()
        {
            string screen = Host.Type("StartEVTANIX\n");
            Assert.Contains("Gama连接已启动", screen);
            Host.WaitFor(() => Host.CadAnswers(50051));
            // A second start is turned away with a message instead of opening another server.
            Assert.Contains("无需再次启动", Host.Type("StartEVTANIX\n"));

            var health = new NSGeoMessage();
            // The health check answer carries GeoType 10086, the product name in TextContent and
            // the drawing name in Layer.
            NSCommonMessageClient.CreateClientIfNotExist(50051).GetCadObject(new NSGeoRequest { RequestValue = "HealthCheck" }, health);
            Assert.Equal((10086, "AutoCAD 2024", "Drawing1.dwg"), (health.GeoType, health.TextContent, health.Layer));

            bool ran = false;
            // The remote request names the probe by its local name in lower case, and the test
            // expects the probe to run anyway.
            Document.Commands["RemoteProbeLocal"] = new System.Collections.Generic.KeyValuePair<string, Action>("REMOTEPROBE", () => ran = true);
            // The call blocks until the command runs on the host thread, so it is made on a worker
            // task. Wait(300) failing shows it does not finish alone, and pumping RunNextCommand
            // here lets it complete.
            var call = Task.Run(() => NSCommonMessageClient.CreateClientIfNotExist(50051).GetCadObject(new NSGeoRequest { RequestValue = "remoteprobelocal" }, new NSGeoMessage()));
            Assert.False(call.Wait(300));
            for (int i = 0; i < 50 && !call.IsCompleted; i++)
                Host.Doc.RunNextCommand(100);
            Assert.True(ran && call.IsCompleted);

            Assert.Contains("Gama连接已关闭", Host.Type("ShutDownEVTANIX\n"));
            Assert.False(Host.CadAnswers(50051));
        }

        [Fact]
        public void RibbonButtonRunsItsCommand()
        {
            bool ran = false;
            Document.Commands["RIBBONPROBE"] = new System.Collections.Generic.KeyValuePair<string, Action>("RIBBONPROBE", () => ran = true);
            // The button's parameter, in mixed case with a trailing space, only queues
            // RIBBONPROBE; the empty Type call pumps the queue so it runs.
            new RibbonCommandHandler().Execute(new Autodesk.Windows.RibbonButton { CommandParameter = "RibbonProbe " });
            Host.Type("");
            Assert.True(ran);
        }

        [Fact]
        public void SettingViewModelStartsAndEndsTheConnection()
        {
            Assert.NotNull(Host.Doc);
            var model = new SettingWindowViewModel();
            var changed = new System.Collections.Generic.List<string>();
            model.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            Assert.Equal("未启动", model.TextID);
            model.StartButtonClickedCommand.Execute(null);
            Assert.Equal(("1#", System.Drawing.Brushes.Green), (model.TextID, model.ButtonColor));
            Host.WaitFor(() => Host.CadAnswers(50051));
            // A new view model also shows "1#", so the connection state is held outside the
            // instance.
            Assert.Equal("1#", new SettingWindowViewModel().TextID);
            changed.Clear();
            model.EndButtonClickedCommand.Execute(null);
            Assert.Equal(("未启动", System.Drawing.Brushes.Red), (model.TextID, model.ButtonColor));
            // Ending the connection must raise PropertyChanged for ButtonColor so a bound view
            // redraws, and it must clear EvtanixConnecter.MessageService and close the port.
            Assert.Contains("ButtonColor", changed);
            Assert.Null(EvtanixConnecter.MessageService);
            Assert.False(Host.CadAnswers(50051));
        }
    }
}
