/*
 * Adds the EVTANIX entry points to AutoCAD when the assembly loads: a ribbon tab with two buttons,
 * an "001" toolbar in the ACAD menu group, and an EVTANIX pull-down menu. Each item runs the
 * StartEvtanix, EvtanixSettingWindow or ShutDownEvtanix command by sending its text to the command
 * line. Each builder is also registered as a session command so it can be run again, and each
 * returns early when its item already exists, so reruns add nothing twice. RibbonCommandHandler
 * links ribbon clicks to the active document's command line.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Interop.Common;
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;

namespace NSCADSlot
{
    /// <summary>
    /// Runs the CommandParameter text of the clicked ribbon button as a command. CanExecute is
    /// always true and CanExecuteChanged is never raised.
    /// </summary>
    public class RibbonCommandHandler : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Parameters that are not a RibbonButton are ignored.
            if (parameter is RibbonButton item)
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc != null && item.CommandParameter != null)
                {
                    // The text is sent to the active document with activation on, no wrap-up of an
                    // inactive document, and no echo. Its trailing space ends the command as Enter
                    // would.
                    doc.SendStringToExecute(item.CommandParameter.ToString(),true,false,false);
                }
            }
        }
    }
    public class RibbonUI : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        /// <summary>
        /// Called by AutoCAD when the assembly is loaded.
        /// </summary>
        public void Initialize()//  加载时进行
        {
            // If the ribbon does not exist yet at load time, EvtanixRibbon returns without adding the
            // tab.
            EvtanixRibbon();
            // Adds the toolbar, or leaves an existing "001" toolbar as it is.
            EvtanixToolBar();
            EvtanixMenu();
        }

        public void Terminate()  //  卸载时进行
        {
        }

        /// <summary>
        /// 创建Gama选项卡
        /// </summary>
        [CommandMethod("MyGroup", "EvtanixRibbon", "EvtanixRibbon", CommandFlags.Session)]
        public void EvtanixRibbon()
        {
            RibbonControl RibbonCtrl = Autodesk.Windows.ComponentManager.Ribbon;
            // No ribbon is available yet, so no tab is added.
            if (RibbonCtrl == null) return;
            string Id = "Evtanix.RibbonId1";
            var ribbonTabs = RibbonCtrl.FindTab(Id);
            // The tab id guards against adding a second tab when the command is run again.
            if (ribbonTabs != null) return;
            RibbonTab tab = new RibbonTab();
            tab.Title = "EVTANIX";
            tab.Id = Id;
            tab.IsActive = true;              //  选项卡默认激活
            RibbonCtrl.Tabs.Add(tab);  //  添加选项卡

            //添加panel
            RibbonPanelSource panelSource = new RibbonPanelSource();
            panelSource.Title = "EVTANIX";
            RibbonPanel rpanel = new RibbonPanel();
            rpanel.Source = panelSource;
            tab.Panels.Add(rpanel);

            //添加按键
            RibbonButton button = new RibbonButton();
            //创建按钮的图片
            string baseDir = System.IO.Path.GetDirectoryName(GetType().Assembly.Location) + "\\";
            // Icons are read from an Icons folder next to the assembly, and Uri needs the absolute
            // path that Assembly.Location gives.
            string smallImage = string.Format("{0}\\{1}\\{2}.png", baseDir, "Icons", "EvtanixIcon");
            Uri uriSmallImage = new Uri(smallImage);
            BitmapImage imgSmallImage = new BitmapImage(uriSmallImage);
            button.Image = imgSmallImage;
            button.LargeImage = imgSmallImage;
            button.ShowImage = true;
            button.Size = RibbonItemSize.Large;
            button.Text = "启动连接";
            button.ShowText = true;

            string settingImage = string.Format("{0}\\{1}\\{2}.png", baseDir, "Icons", "Setting");
            RibbonButton button2 = new RibbonButton();
            Uri uriSettingImage = new Uri(settingImage);
            BitmapImage imgSettingImage = new BitmapImage(uriSettingImage);
            button2.Image = imgSettingImage;
            button2.LargeImage = imgSettingImage;
            button2.ShowImage = true;
            button2.Size = RibbonItemSize.Large;
            button2.Text = "遥控设置";
            button2.ShowText = true;

            //命令绑定中指定按钮按下事件处理函数
            button.CommandHandler = new RibbonCommandHandler();
            // The trailing space submits the command once the text reaches the command line.
            button.CommandParameter = "StartEvtanix ";

            button2.CommandHandler = new RibbonCommandHandler();
            button2.CommandParameter = "EvtanixSettingWindow ";

            //将按键添加
            panelSource.Items.Add(button);
            panelSource.Items.Add(button2);

            //让Ribbon窗口激活
            RibbonCtrl.ActiveTab = RibbonCtrl.FindTab(Id);
        }
        [CommandMethod("MyGroup", "EvtanixToolBar", "EvtanixToolBar", CommandFlags.Session)]
        public void EvtanixToolBar()
        {
            Autodesk.AutoCAD.Interop.AcadApplication ap = (Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            AcadToolbar oTBar = null; //编程创建工具栏，这里首先定义一个工具栏。
            String sMenuGroup = "ACAD";//定义菜单组的名称。
            // The toolbar is added to the ACAD menu group under the name 001, once.
            foreach (AcadToolbar toolbar in ap.MenuGroups.Item(sMenuGroup).Toolbars) if (toolbar.Name == "001") return;
            oTBar = ap.MenuGroups.Item(sMenuGroup).Toolbars.Add("001");

            string baseDir = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
            string smallImage = string.Format("{0}\\{1}\\{2}.bmp", baseDir, "Icons", "EvtanixIcon");

            // The button at index 0 sends "StartEvtanix " as its macro.
            AcadToolbarItem tbi1 = oTBar.AddToolbarButton(0, "启动Gama连接", "启动Gama连接", "StartEvtanix ", false);// 设置工具栏上面加几个元素.
            //设置工具栏的小图片. 大图片通过图片所在目录放大图片文件名一样，但是后缀为Large.bmp  故此没有实现
            try
            {
                tbi1.SetBitmaps(smallImage, smallImage);
            }
            catch (System.Exception ex)
            {
                // A bitmap that fails to load is rethrown, so the code below does not run and the
                // toolbar stays undocked.
                throw ex;
            }
            //添加工具栏的按钮 
            try
            {
                string settingImage = string.Format("{0}\\{1}\\{2}.bmp", baseDir, "Icons", "Setting");
                // The button at index 1 opens the settings window through its macro.
                AcadToolbarItem tbi2 = oTBar.AddToolbarButton(1, "遥控设置", "遥控设置", "EvtanixSettingWindow ", false);
                tbi2.SetBitmaps(settingImage, settingImage);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            // The finished toolbar is docked on the right and then shown.
            oTBar.Dock(AcToolbarDockStatus.acToolbarDockRight);
            oTBar.Visible = true; //设置工具栏显示.
        }

        [CommandMethod("MyGroup", "EvtanixMenu", "EvtanixMenu", CommandFlags.Session)]
        public void EvtanixMenu()
        {
            try
            {
                AcadApplication ap = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                if (ap == null) return;
                // Returns quietly when the menu groups cannot be read.
                if (ap.MenuGroups == null || ap.MenuGroups.Item(0) == null) return;
                AcadMenuGroups grps = ap.MenuGroups;

                int count = 0;
                // Counts the groups up to the one named amacad, ignoring case. The EVTANIX menu goes
                // into the group just before it, or into the last counted group when no such name
                // exists.
                foreach (AcadMenuGroup grp in grps)
                {
                    if (grp != null)
                    {
                        string name = grp.Name;
                        if (name.ToLower() == "amacad")
                        { break; }
                        count++;
                    }
                }

                // Example: with groups ACAD, X and AMACAD, count ends at 2, so the menu goes into
                // Item(1), which is X. A group that already has an EVTANIX menu ends the method.
                foreach (AcadPopupMenu menu in ap.MenuGroups.Item(count - 1).Menus) if (menu.Name == "EVTANIX") return;
                AcadPopupMenu env_popup = ap.MenuGroups.Item(count - 1).Menus.Add("EVTANIX");

                // The menu bar count is taken before the insert, so the target index is set by the
                // bar as it was.
                int menuBarCount = ap.MenuBar.Count;
                // Each new index is the menu's current count plus one, so items go in the order
                // written: start, stop, separator, settings, separator.
                env_popup.AddMenuItem(env_popup.Count + 1, "启动Gama", "StartEvtanix ");
                env_popup.AddMenuItem(env_popup.Count + 1, "关闭Gama", "ShutDownEvtanix ");
                env_popup.AddSeparator(env_popup.Count + 1);
                env_popup.AddMenuItem(env_popup.Count + 1, "遥控设置", "EvtanixSettingWindow ");
                env_popup.AddSeparator(env_popup.Count + 1);
                // An index one past the current count puts the EVTANIX menu at the end of the menu
                // bar.
                env_popup.InsertInMenuBar(menuBarCount + 1);
            }
            catch (System.Exception ex)
            {
                // Any COM failure is rethrown to the caller, which is Initialize when loading or
                // the command when run by hand.
                throw ex;
            }
        }
    }
}
