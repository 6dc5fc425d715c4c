/*
 * Command line options type that adds nothing to CommandLineOptionsBase.
 */
using ViDi2.Common.CommandLine;

namespace Cognex.Designer.DeepLearning
{
    public class ViDiDesignerCommandLineOptions : CommandLineOptionsBase
    {
        public ViDiDesignerCommandLineOptions()
            :base()
        {
        }
    }
}
