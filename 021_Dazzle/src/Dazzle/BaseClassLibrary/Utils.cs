using System;
using System.Threading.Tasks;
using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary
{
    public static class Utils
    {
        /// <summary>
        /// Runs the work on the thread pool without waiting for it; a failure is traced, not thrown.
        /// </summary>
        public static void FireAndForget(Action work)
        {
            Task.Run(() =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Tracer.BaseClassLibrary.Error(e, "Background work failed");
                }
            });
        }
    }
}
