// Stand-in for the engine library: the database-file handler delegate of its training UI, and the
// namespaces the plug-in imports without using any type from them (an internal marker makes each exist).
using System.IO;

namespace ViDi2.Training.UI.ViewModels
{
    /// <summary>Adds the images of a database file to a database.</summary>
    public delegate void CdbFileHandler(FileInfo file, IDatabase database);
}

namespace ViDi2.Common.Utilities.Logging { internal static class NamespaceMarker { } }
namespace ViDi2.Common.Utilities.Logging.Interfaces { internal static class NamespaceMarker { } }
namespace ViDi2.Common.Utilities.ErrorHandling { internal static class NamespaceMarker { } }
namespace ViDi2.Common.Utilities.ErrorHandling.Interfaces { internal static class NamespaceMarker { } }
namespace ViDi2.Train { internal static class NamespaceMarker { } }
