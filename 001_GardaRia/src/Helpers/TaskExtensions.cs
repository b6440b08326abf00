/*
 * Accepts a task and does nothing; the task is neither awaited nor observed.
 */
using System.Threading.Tasks;

namespace GardaRia.Helpers
{
    public static class TaskExtensions
    {
        public static void DiscardTask(this Task ignored)
        {
        }
    }
}
