// Stand-in for AutoCAD's COM menus and toolbars (Autodesk.AutoCAD.Interop, .Interop.Common), the
// ribbon (Autodesk.Windows) and the Properties palette (Autodesk.AutoCAD.Internal.PropertyInspector).
// A toolbar made visible and a menu put in the menu bar are written to the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Interop.Common
{
    public enum AcToolbarDockStatus
    {
        acToolbarDockTop = 0,
        acToolbarDockBottom = 1,
        acToolbarDockLeft = 2,
        acToolbarDockRight = 3,
        acToolbarFloating = 4,
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>
    /// What AutoCAD's window shows, written to the console.
    /// </summary>
    public static class Screen
    {
        public static void Show(string what) => Console.WriteLine("[" + what + "]");
    }
}

namespace Autodesk.AutoCAD.Interop
{
    using Autodesk.AutoCAD.Interop.Common;

    public class AcadApplication
    {
        public AcadMenuGroups MenuGroups { get; } = new AcadMenuGroups();
        public AcadMenuBar MenuBar { get; } = new AcadMenuBar();
    }

    public class AcadMenuGroups : IEnumerable
    {
        private readonly List<AcadMenuGroup> groups = new List<AcadMenuGroup> { new AcadMenuGroup("ACAD") };

        public int Count => groups.Count;

        /// <summary>
        /// A group by its position or its name.
        /// </summary>
        public AcadMenuGroup Item(object index) =>
            index is string name ? groups.First(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) : groups[Convert.ToInt32(index)];

        public IEnumerator GetEnumerator() => groups.GetEnumerator();
    }

    public class AcadMenuGroup
    {
        internal AcadMenuGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public AcadToolbars Toolbars { get; } = new AcadToolbars();
        public AcadPopupMenus Menus { get; } = new AcadPopupMenus();
    }

    public class AcadToolbars : List<AcadToolbar>
    {
        public AcadToolbar Add(string toolbarName)
        {
            var toolbar = new AcadToolbar(toolbarName);
            Add(toolbar);
            return toolbar;
        }
    }

    public class AcadToolbar
    {
        private readonly List<AcadToolbarItem> items = new List<AcadToolbarItem>();
        private bool visible;

        internal AcadToolbar(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public AcToolbarDockStatus DockStatus { get; private set; } = AcToolbarDockStatus.acToolbarFloating;
        public int Count => items.Count;
        public AcadToolbarItem Item(int index) => items[index];

        /// <summary>
        /// The help string and flyout argument are ignored here, and an index past the end appends.
        /// AutoCAD keeps the help string and can make the button a flyout.
        /// </summary>
        public AcadToolbarItem AddToolbarButton(object index, string name, string helpString, string macro, object flyoutButton)
        {
            var item = new AcadToolbarItem(name, macro);
            items.Insert(Math.Min(Convert.ToInt32(index), items.Count), item);
            return item;
        }

        public void Dock(AcToolbarDockStatus side) => DockStatus = side;

        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                if (value)
                    Windows.Screen.Show($"toolbar {Name}, {DockStatus}: " + string.Join(" | ", items.Select(i => $"{i.Name} ({i.Macro.Trim()})")));
            }
        }
    }

    public class AcadToolbarItem
    {
        internal AcadToolbarItem(string name, string macro)
        {
            Name = name;
            Macro = macro;
        }

        public string Name { get; }
        public string Macro { get; }
        public string SmallIconName { get; private set; }

        /// <summary>
        /// The bitmaps are files; one that isn't there is refused.
        /// </summary>
        public void SetBitmaps(string smallIconName, string largeIconName)
        {
            foreach (string file in new[] { smallIconName, largeIconName })
            {
                if (!File.Exists(file.Replace('\\', Path.DirectorySeparatorChar)))
                    throw new COMException("The bitmap can't be found: " + file);
            }
            SmallIconName = smallIconName;
        }
    }

    public class AcadPopupMenus : List<AcadPopupMenu>
    {
        public AcadPopupMenu Add(string menuName)
        {
            var menu = new AcadPopupMenu(menuName);
            Add(menu);
            return menu;
        }
    }

    public class AcadPopupMenuItem
    {
        internal AcadPopupMenuItem(string label, string macro)
        {
            Label = label;
            Macro = macro;
        }

        public string Label { get; }
        public string Macro { get; }
    }

    public class AcadPopupMenu
    {
        private readonly List<AcadPopupMenuItem> items = new List<AcadPopupMenuItem>();

        internal AcadPopupMenu(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public int Count => items.Count;
        public AcadPopupMenuItem Item(int index) => items[index];

        public AcadPopupMenuItem AddMenuItem(object index, string label, string macro)
        {
            var item = new AcadPopupMenuItem(label, macro);
            items.Insert(Math.Min(Convert.ToInt32(index), items.Count), item);
            return item;
        }

        /// <summary>
        /// Here a separator is an ordinary item labelled "--" with an empty macro, unlike AutoCAD,
        /// which marks the item as a separator.
        /// </summary>
        public AcadPopupMenuItem AddSeparator(object index) => AddMenuItem(index, "--", "");

        public void InsertInMenuBar(object index)
        {
            var bar = ((AcadApplication)ApplicationServices.Application.AcadApplication).MenuBar;
            bar.Insert(Math.Min(Convert.ToInt32(index), bar.Count), this);
            Windows.Screen.Show("menu bar: " + string.Join(" | ", bar.Select(m => m.Name)) + $"; {Name}: " + string.Join(" | ", items.Select(i => i.Label)));
        }
    }

    public class AcadMenuBar : List<AcadPopupMenu>
    {
        public AcadMenuBar() : base(new[] { new AcadPopupMenu("File"), new AcadPopupMenu("Edit"), new AcadPopupMenu("View") })
        {
        }
    }
}

namespace Autodesk.Windows
{
    public enum RibbonItemSize
    {
        Standard = 0,
        Large = 1,
    }

    public class RibbonButton
    {
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
        public bool ShowImage { get; set; }
        public RibbonItemSize Size { get; set; }
        public ICommand CommandHandler { get; set; }
        public object CommandParameter { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public List<RibbonButton> Items { get; } = new List<RibbonButton>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public RibbonTab ActiveTab { get; set; }

        public RibbonTab FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);
    }

    public static class ComponentManager
    {
        /// <summary>
        /// This stub gives a ribbon at once, whereas AutoCAD's ComponentManager.Ribbon stays null
        /// until the ribbon has been created.
        /// </summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }
}

namespace Autodesk.AutoCAD.Internal.PropertyInspector
{
    public class CollectionVector
    {
        private readonly List<object> items;

        internal CollectionVector(IEnumerable<object> items)
        {
            this.items = items.ToList();
        }

        public int Count() => items.Count;
        public object Item(int index) => items[index];
    }

    public class CategoryCollectable
    {
        internal CategoryCollectable(CollectionVector properties)
        {
            Properties = properties;
        }

        public CollectionVector Properties { get; }
    }

    /// <summary>
    /// One named value of the palette, read from the object behind a COM pointer.
    /// </summary>
    public class PropertyCollectable
    {
        internal PropertyCollectable(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool GetValue(IntPtr punk, ref object value)
        {
            var entity = Marshal.GetObjectForIUnknown(punk) as CustomEntity;
            var found = entity?.PaletteValues.FirstOrDefault(p => p.Key == Name);
            value = found?.Value;
            return found?.Key != null;
        }
    }

    /// <summary>
    /// The palette shows an object of another application's class as one category of its values.
    /// </summary>
    public static class ObjectPropertyManagerProperties
    {
        public static CollectionVector GetProperties(ObjectId id, bool bIsRootObject, bool bIsSecondaryObject)
        {
            if (!(id.GetObject(OpenMode.ForRead) is CustomEntity entity))
                return new CollectionVector(new object[0]);
            var properties = new CollectionVector(entity.PaletteValues.Select(p => (object)new PropertyCollectable(p.Key)));
            return new CollectionVector(new object[] { new CategoryCollectable(properties) });
        }
    }

    public static class ObjectPropertyManagerPropertyUtility
    {
        public static IntPtr GetIUnknownFromObjectId(ObjectId id) => Marshal.GetIUnknownForObject(id.GetObject(OpenMode.ForRead));
    }
}
