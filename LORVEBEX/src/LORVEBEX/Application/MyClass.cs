using System;
using System.Threading;

namespace LORVEBEX.Application
{
    class MyClass
    {
        // Delegate to notify the caller on completion of the method
        public delegate void OnWorkerMethodCompleteDelegate(string message);

        // Event variable associated with the delegate
        public event OnWorkerMethodCompleteDelegate OnWorkerComplete;

        public string StatusShow { get; set; }

        public void WorkerMethod()
        {
            Thread.Sleep(10);

            // Instead of returning a value, invoke the delegate to communicate
            // back to the caller
            this.OnWorkerComplete("The processing is complete");

        }

    }
}
