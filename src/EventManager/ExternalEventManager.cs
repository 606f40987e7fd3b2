/*
 * Queues work items from any thread and runs them on Revit's API thread through one ExternalEvent
 * whose handler is this class. Callers enqueue under syncLock, raise the event, and then block on
 * an empty dispatcher call. When Revit calls Execute, it drains the queue one item at a time. The
 * free event is reset while a drain runs, and EnqueueItem reads it to decide whether to wait.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace sydeTro.RevitPlugin.EventManager
{
    class ExternalEventManager : IExternalEventHandler, IExternalEventManager
    {
        protected String name;
        System.Windows.Threading.Dispatcher revitsDispatcher = null;
        public AutoResetEvent NeedsExecution { get; set; }
        Queue<QueueItem> queueItems = null;
        readonly Object syncLock = new object();
        ExternalEvent currentEvent = null;

        private ManualResetEvent free = new System.Threading.ManualResetEvent(true);

        /// <summary>
        /// The dispatcher and the ExternalEvent both come from the constructing thread, so the
        /// later empty Invoke calls are queued on that thread.
        /// </summary>
        public ExternalEventManager(String name)
        {
            this.revitsDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.currentEvent = ExternalEvent.Create(this);
            this.name = name;
            this.queueItems = new Queue<QueueItem>();
        }

        public void EnqueueItems(IEnumerable<QueueItem> items)
        {
            lock (syncLock)
            {
                items.ToList().ForEach((X) => this.queueItems.Enqueue(X));
            }
            currentEvent.Raise();
            // An empty Invoke blocks the caller until the dispatcher thread has processed it. It
            // happens after syncLock is released, since Execute takes it on that thread.
            revitsDispatcher.Invoke(new Action(() => { }));
        }

        public void EnqueueItem(QueueItem item)
        {
            lock (syncLock)
            {
                this.queueItems.Enqueue(item);

            }
            currentEvent.Raise();
            // WaitOne(1) succeeds only while no drain is running; during a drain the caller
            // returns at once instead of waiting on the dispatcher.
            if(free.WaitOne(1))    revitsDispatcher.Invoke(new Action(() => { }));
        }

        public void Execute(UIApplication app)
        {
            free.Reset();
            QueueItem currentItem = null;
            lock (syncLock)
            {
                // The lock covers only the dequeue, so other threads can enqueue while an item
                // runs, and those items are handled in this same drain.
                if (this.queueItems.Count() > 0) currentItem = this.queueItems.Dequeue();
            }
            while (currentItem != null)
            {
                try
                {
                    currentItem.Execute(app);
                }
                catch (Exception ex)
                {
                    // A failing item records the exception on itself and the loop moves on to the
                    // next item.
                    currentItem.SetError(ex);
                }
                lock (syncLock)
                {
                    if (this.queueItems.Count() > 0) currentItem = this.queueItems.Dequeue();
                    else currentItem = null;
                }
            }
            free.Set();

        }

        public string GetName()
        {
            return this.name;


        }
    }
}
