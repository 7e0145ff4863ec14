using System.ComponentModel;
using System.Threading;

namespace YAPP.Framework
{
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread workerThread;
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // The thread is captured so Abort targets the thread running this DoWork.
            this.workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true; //We must set Cancel property to true! 
                Thread.ResetAbort(); //Prevents ThreadAbortException propagation
            }
            finally
            {
                // Once the work is over the thread goes back to the pool, so Abort must not reach it.
                this.workerThread = null;
            }
        }
        public void Abort()
        {
            // Does nothing when no work is running; the reference is cleared so a second call is a
            // no-op.
            if (this.workerThread != null)
            {
                workerThread.Abort();
                this.workerThread = null;
            }
        }
    }
}
