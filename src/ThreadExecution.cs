using System;
using System.Threading;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.File.Runtime
{
    public class ThreadExecution
    {
        public delegate void Function();

        /// <summary>
        /// This function executes the passed function in a different thread and waits for it 
        /// to complete. This is done so that the activity can continue to process events and 
        /// the UI does not timeout.
        /// </summary>
        public static void Execute(Function function, ActivityRuntime activityRuntime)
        {
            // Create a thread to run the function.
            bool threadEnded = false;
            Exception threadException = null;

            Thread thread = new Thread(delegate()
            {
                try
                {
                    function();
                }
                catch (Exception ex)
                {
                    threadException = ex;
                }
                finally
                {
                    threadEnded = true;
                }
            });

            thread.Start();

            while (!threadEnded)
            {
                // we give up to 80% to this routine.
                //lib is not giving any event to exact progress of process
                Thread.Sleep(100);
                activityRuntime.PumpMessages();
                if (activityRuntime.Progress < 80)
                {
                    activityRuntime.Progress += 1;
                }
                
                if (activityRuntime.IsTaskAborting)
                {
                    // call it dead, don't wait for it to die.
                    thread.Abort();
                    throw new AmAbortException();
                }
            }

            if (threadException != null)
            {
                throw threadException;
            }
        }
    }
}
