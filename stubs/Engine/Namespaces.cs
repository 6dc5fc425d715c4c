// Stand-in for the engine library: the database-file handler delegate of its training UI.
using System.IO;

namespace ViDi2.Training.UI.ViewModels
{
    /// <summary>Adds the images of a database file to a database.</summary>
    public delegate void CdbFileHandler(FileInfo file, IDatabase database);
}

