/*
 * Contract exposing one flag that reports whether shutdown is in progress.
 */
namespace Cognex.Designer.DeepLearning.Controls
{
	public interface IShutdownListener
	{
		bool IsShuttingDown { get; }

	}
}
