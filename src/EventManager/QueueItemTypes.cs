/*
 * Queue items carry work to run against a Revit UIApplication and then signal Completed so a
 * waiting caller can continue; IExternalEventManager accepts such items for execution.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace sydeTro.RevitPlugin.EventManager
{
    internal class QueueItemAction : QueueItem
    {
        public Action<UIApplication> ActionToExecute { get; set; }

        public override void Execute(UIApplication application)
        {
            ActionToExecute.Invoke(application);
            Completed.Set();
        }
    }

    internal class QueueItemFunction<T1> : QueueItem
    {
        public T1 Result { get; set; }

        public Func<UIApplication, T1> FunctionToExecute { get; set; }

        public override void Execute(UIApplication application)
        {
            // Result is stored before Completed is signalled, so a caller reading it after the
            // wait sees the returned value.
            Result = FunctionToExecute.Invoke(application);
            Completed.Set();
        }
    }

    internal interface IExternalEventManager
    {
        void EnqueueItem(QueueItem item);
    }

}
