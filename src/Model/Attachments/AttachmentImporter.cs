/*
 * Writes a downloaded Revit project or family stream to a local file, then queues a step that runs
 * on Revit's thread through the registered event manager. For a project, the step opens the file,
 * closes the plugin window and rewrites matching element types from the entity's data. For a
 * family, it loads the family and rewrites each of its types. Both methods copy the file on the
 * caller's thread and dispose the source stream before any Revit work is queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using sydeTro.RevitPlugin;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Types;

namespace sydeTro.RevitPlugin.Model.Attachments
{
    internal static class AttachmentImporter
    {
        public static void ImportRvtFileAndAttachProperties(Stream sourceStream, Entity parentEntity, string filename)
        {
            // Missing folders on the path are created, and FileMode.Create overwrites an existing
            // file of that name.
            FileInfo destfile = new FileInfo(filename);
            if (!destfile.Directory.Exists) destfile.Directory.Create();
            using (FileStream sw = new FileStream(destfile.FullName, FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.None))
            {
                byte[] buffer = new byte[10 * 1024 * 1024];
                // Copies in 10 MB chunks until Read returns 0.
                int needread = sourceStream.Read(buffer, 0, buffer.Length);
                while (needread > 0)
                {
                    sw.Write(buffer, 0, needread);
                    needread = sourceStream.Read(buffer, 0, buffer.Length);
                }
                sw.Flush();
            }
            sourceStream.Dispose();

            var Item = new EventManager.QueueItemAction
            {

                ActionToExecute = (UIApplication app) =>
                {



                    // This action runs later, inside the handler's Execute, where Revit API calls
                    // are allowed.
                    app.OpenAndActivateDocument(destfile.FullName);
                    IWindowController controller = ServiceLocator.Instance.Resolve<IWindowController>();
                    controller.CloseWindow();
                    // Errors in the matching and replacement are caught and dropped below, so the
                    // queue item is not marked as failed for them.
                    try
                    {
                        FilteredElementCollector collector = new FilteredElementCollector(app.ActiveUIDocument.Document);

                        String fab = parentEntity.Manufacturer.ToUpper();

                        // Keeps types whose Model parameter has a value that the upper-cased
                        // manufacturer begins with. Manufacturer "Abc Doors" becomes "ABC DOORS",
                        // which matches a Model of "ABC" but not "Abc", since StartsWith compares
                        // case.
                        var partToReplace = collector.WhereElementIsElementType().OfType<ElementType>().Where(X => X.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL) != null).Where(X => X.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).HasValue).Where(X => fab.StartsWith(X.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString())).ToList();

                        if (partToReplace.Count() > 0)
                        {
                            // One transaction wraps every replacement, as Revit only accepts model
                            // changes inside an open transaction.
                            using (Transaction t = new Transaction(app.ActiveUIDocument.Document, "set values"))
                            {
                                t.Start();
                               
                               partToReplace.ForEach((X) => TypeGenerator.ReplaceType(parentEntity, X, app));
                                t.Commit();

                            }



                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            };
            var eventManager = ServiceLocator.Instance.Resolve<EventManager.IExternalEventManager>();
            eventManager.EnqueueItem(Item);
        }



        public static void ImportRfaFileAndAttachProperties(Stream sourceStream, Entity parentEntity, string filename)
        {
            FileInfo destfile = new FileInfo(filename);
            if (!destfile.Directory.Exists) destfile.Directory.Create();
            using (FileStream sw = new FileStream(destfile.FullName, FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.None))
            {
                byte[] buffer = new byte[10 * 1024 * 1024];
                int needread = sourceStream.Read(buffer, 0, buffer.Length);
                while (needread > 0)
                {
                    sw.Write(buffer, 0, needread);
                    needread = sourceStream.Read(buffer, 0, buffer.Length);
                }
                sw.Flush();
            }
            sourceStream.Dispose();

            var Item = new EventManager.QueueItemAction
            {

                ActionToExecute = (UIApplication app) =>
                {

                    using (Transaction t = new Transaction(app.ActiveUIDocument.Document, "Loading RFA from sydeTro"))
                    {
                        t.Start();
                        Autodesk.Revit.DB.Family loaded;
                        app.ActiveUIDocument.Document.LoadFamily(destfile.FullName, out loaded);
                        // LoadFamily leaves loaded null when it loads nothing, and the message
                        // reports this as an existing family.
                        if (loaded == null) MessageBox.Show("Échec du chargement, la famille existe déjà");
                        
                        
                        // The load transaction is committed before the per-type transactions
                        // start, as Revit allows only one open transaction on a document at a
                        // time.
                        t.Commit();
                        if (loaded != null)
                        {
                            app.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>() { loaded.Id });
                            List<ElementId> Ids = loaded.GetFamilySymbolIds().ToList<ElementId>();
                            // Each family symbol id is resolved back to its element, and OfType
                            // drops any that are not ElementType.
                            List<Autodesk.Revit.DB.ElementType> typessymbols = Ids.Select(X => app.ActiveUIDocument.Document.GetElement(X)).OfType<Autodesk.Revit.DB.ElementType>().ToList();
                            foreach (var family in typessymbols)
                            {
                                // Each type gets its own transaction, named after it, so each
                                // annotation is committed separately.
                                using (Transaction t2 = new Transaction(app.ActiveUIDocument.Document, $"Annotate {family.Name} "))
                                {
                                    t2.Start();

                                    TypeGenerator.ReplaceType(parentEntity, family, app);
                                    t2.Commit();
                                }
                               
                            }
                        }
                    }
                   
                }
            };
            var eventManager = ServiceLocator.Instance.Resolve<EventManager.IExternalEventManager>();
            eventManager.EnqueueItem(Item);
        }
    }
}
