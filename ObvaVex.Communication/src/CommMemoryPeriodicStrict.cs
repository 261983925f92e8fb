/*
 * Paces the periodic read by a counter the device reports. Each cycle waits for the counter to
 * change, reads all pages, flushes pending write sections and checks the counter again, raising
 * OnReading, OnWriting and OnDataReady at those steps. InSync counts cycles in which the counter
 * jumped by more than one or moved during the read and write. Unlike the base loop, any error is
 * sent to OnError and ends monitoring.
 */
using System;

namespace ObvaVex.Communication
{
    public class CommMemoryPeriodicStrict : CommMemoryPeriodic
    {
        public int InSync { get; private set; }

        private ushort taskCounter = 0;

        public uint TaskCounter { get { return this.taskCounter; } }

        public event EventHandler<CommMemoryPeriodicEventArgs> OnReading;
        public event EventHandler<CommMemoryPeriodicEventArgs> OnWriting;
        /// <summary>
        /// Hides the base class event of the same name; this class's loop raises only this one.
        /// </summary>
        public event EventHandler<CommMemoryPeriodicEventArgs> OnDataReady;

        public class CommMemoryPeriodicEventArgs : EventArgs
        {
            public ushort TaskCounter;
            public int InSync;

            public CommMemoryPeriodicEventArgs(ushort taskCounter, int inSync)
            {
                this.TaskCounter = taskCounter;
                this.InSync = inSync;
            }
        }

        public CommMemoryPeriodicStrict(ICommMaster master) : base(master)
        {
        }

        protected override void DoMonitoring()
        {
            string err = this.InitPeriodicMonitoring();
            this.initializationCompletedEvent.Set();
            if (!string.IsNullOrEmpty(err))
            {
                this.SetError(err);
                return;
            }

            this.InSync = 0;
            if (this.monitorSections.Count > 0)
            {
                // The first wait starts from the counter read here, so the first cycle runs after
                // the next change.
                ushort previousTaskCounter = 0;
                err = this.master.GetMemoryStatusForPeriodic(out previousTaskCounter);
                if (!string.IsNullOrEmpty(err))
                {
                    this.SetError(err);
                    return;
                }

                do
                {
                    err = this.Monitor(previousTaskCounter);
                    if (!string.IsNullOrEmpty(err))
                    {
                        this.SetError(err);
                        return;
                    }

                    this.OnFirstMonitoringCompleted();

                    // The next wait starts from the counter read after the writes, not the one
                    // that began this cycle.
                    previousTaskCounter = this.taskCounter;
                }
                while (true);
            }
        }

        /// <summary>
        /// A change between the start of the cycle and the end of the writes means the device
        /// stepped during the read and write, and that counts in InSync.
        /// </summary>
        private string CheckTaskCounter()
        {
            ushort old = this.taskCounter;
            var error = this.master.GetMemoryStatusForPeriodic(out this.taskCounter);
            if (this.taskCounter != old)
                ++this.InSync;
            return error;
        }

        private string Monitor(ushort previousTaskCounter)
        {
            string err = WaitForNewTaskCounter(previousTaskCounter);

            if (!string.IsNullOrEmpty(err))
                return err;

            if (this.OnReading != null)
                this.OnReading(this, new CommMemoryPeriodicEventArgs(this.taskCounter, this.InSync));

            err = this.GetMemoryForPeriodic();

            if (!string.IsNullOrEmpty(err))
                return err;

            if (this.OnWriting != null)
                this.OnWriting(this, new CommMemoryPeriodicEventArgs(this.taskCounter, this.InSync));

            err = this.WriteSections();

            if (!string.IsNullOrEmpty(err))
                return err;

            err = this.CheckTaskCounter();
            if (!string.IsNullOrEmpty(err))
                return err;

            if (this.OnDataReady != null)
                this.OnDataReady(this, new CommMemoryPeriodicEventArgs(this.taskCounter, this.InSync));

            return err;
        }

        private string WaitForNewTaskCounter(ushort previousTaskCounter)
        {
            string err;

            // Polls without delay until the counter differs.
            do
            {
                err = this.master.GetMemoryStatusForPeriodic(out this.taskCounter);
                if (!string.IsNullOrEmpty(err))
                    return err;
            }
            while (this.taskCounter == previousTaskCounter);

            // The ushort cast handles wraparound: from 65535 to 1 the step is 2 and counts in
            // InSync, while from 5 to 6 it is 1 and does not.
            if ((ushort)(this.taskCounter - previousTaskCounter) > 1)
                ++this.InSync;

            return err;
        }
    }
}
