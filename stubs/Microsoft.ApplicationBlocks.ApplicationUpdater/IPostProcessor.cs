// Stand-in for the Updater Application Block (served by no registry): the post-processor
// contract an update's own assembly implements; the updater calls Run after copying the files.
namespace Microsoft.ApplicationBlocks.ApplicationUpdater.Interfaces
{
	public interface IPostProcessor
	{
		void Run();
	}
}
