using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace NSCADSlot
{
    /// <summary>
    /// The active document, its editor and its database.
    /// </summary>
    public static class CADBasic
    {
        /// <summary>
        /// Returns null when no drawing is open. GetEditor and GetCurDb dereference it, so they
        /// need an open drawing.
        /// </summary>
        public static Document GetCurDoc()
        {
            return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        }

        public static Editor GetEditor()
        {
            return GetCurDoc().Editor;
        }

        public static Database GetCurDb()
        {
            return GetCurDoc().Database;
        }
    }
}
