// A stand-in for AutoCAD's managed API (ApplicationServices): one active document, empty or opened from a drawing file.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
        }

        public Database Database { get; }
        public Editor Editor { get; } = new Editor();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; } = new Document(new Database(null));

        /// <summary>Reads a drawing file (see Database) and makes it the active document.</summary>
        public Document Open(string fileName)
        {
            return MdiActiveDocument = new Document(new Database(fileName));
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}
