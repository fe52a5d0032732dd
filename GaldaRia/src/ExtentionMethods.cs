using System.Threading.Tasks;

namespace GaldaRia
{
    public static class ExtentionMethods
    {
        /// <summary>
        /// Runs the task without awaiting it. The empty fault continuation reads nothing from the
        /// task.
        /// </summary>
        public static void NoWait(this Task task)
        {
            task.ContinueWith((Task t) => { }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
