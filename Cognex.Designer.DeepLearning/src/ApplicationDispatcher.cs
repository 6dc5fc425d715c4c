/*
 * Holds a WPF Dispatcher as one shared MEF export, so every importer gets the same settable
 * instance.
 */
using System.Composition;
using System.Windows.Threading;

namespace Cognex.Designer.DeepLearning
{
    [Export(typeof(ApplicationDispatcher))]
    [Shared]
    public class ApplicationDispatcher
    {
        public Dispatcher Dispatcher { get; set; }
    }
}
