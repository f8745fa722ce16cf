// Stand-in for AutoCAD's application, documents, editor and command line
// (Autodesk.AutoCAD.ApplicationServices, .Core, .EditorInput, .Runtime). What AutoCAD shows a
// person is written to the console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Transparent = 1,
        Session = 0x200000,
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            LocalizedNameId = localizedNameId;
            Flags = flags;
        }

        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
    }

    public class RXClass
    {
        internal RXClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        internal Editor(ApplicationServices.Document document)
        {
            Document = document;
        }

        public ApplicationServices.Document Document { get; }

        public void WriteMessage(string message) => Console.Write(message);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A drawing and its command line: strings sent to it are queued, and the host's main thread
    /// runs them one at a time by name.
    /// </summary>
    public class Document
    {
        private readonly BlockingCollection<string> queued = new BlockingCollection<string>();

        internal Document(string name)
        {
            Name = name;
            Database = new Database();
            Editor = new Editor(this);
        }

        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }
        public string CommandInProgress { get; private set; } = "";

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event CommandEventHandler CommandFailed;

        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>
        /// Queues the commands in the string; a space or a newline ends each one.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            foreach (string name in command.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                queued.Add(name);
        }

        /// <summary>
        /// Runs the next queued command; false when none came within the time.
        /// </summary>
        public bool RunNextCommand(int millisecondsTimeout)
        {
            if (!queued.TryTake(out string name, millisecondsTimeout))
                return false;
            Commands.TryGetValue(name, out KeyValuePair<string, Action> command);
            if (command.Value == null)
            {
                Editor.WriteMessage($"\nUnknown command \"{name.ToUpperInvariant()}\".  Press F1 for help.\n");
                return true;
            }
            CommandWillStart?.Invoke(this, new CommandEventArgs(command.Key));
            CommandInProgress = command.Key;
            try
            {
                command.Value();
                CommandInProgress = "";
                CommandEnded?.Invoke(this, new CommandEventArgs(command.Key));
            }
            catch (System.Exception ex)
            {
                CommandInProgress = "";
                Editor.WriteMessage($"\n{command.Key}: {(ex.InnerException ?? ex).Message}\n");
                CommandFailed?.Invoke(this, new CommandEventArgs(command.Key));
            }
            return true;
        }

        /// <summary>
        /// The commands AutoCAD registered, by global and by local name, each with its global name.
        /// </summary>
        public static Dictionary<string, KeyValuePair<string, Action>> Commands { get; } =
            new Dictionary<string, KeyValuePair<string, Action>>(StringComparer.OrdinalIgnoreCase);
    }

    public class DocumentCollection
    {
        internal DocumentCollection()
        {
        }

        public Document MdiActiveDocument { get; } = new Document("Drawing1.dwg");
        public Document CurrentDocument => MdiActiveDocument;
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static object AcadApplication { get; } = new Interop.AcadApplication();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}
