/*
 * Base for one unit of work run on Revit's thread: subclasses supply Execute, and a failure is
 * stored so the waiting side can rethrow it with ReThrowIfNeeded.
 */
using System;

namespace sydeTro.RevitPlugin.EventManager
{
    abstract class QueueItem
    {
        public abstract void Execute(Autodesk.Revit.UI.UIApplication application);

        public System.Threading.AutoResetEvent Completed { get; set; }
        private Exception exception = null;

        public QueueItem()
        {
            Completed = new System.Threading.AutoResetEvent(false);
        }
        /// <summary>
        /// Keeps the exception and signals Completed so that a waiter wakes up.
        /// </summary>
        internal void SetError(Exception ex)
        {
            this.exception = ex;
            Completed.Set();

        }
        public void ReThrowIfNeeded()
        {
            if (this.exception != null) throw this.exception;
        }

    }



}
