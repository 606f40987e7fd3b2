/*
 * Creates or looks up shared parameter definitions in a group named "sydeTro" inside a scratch
 * shared parameter file. The constructor makes sure the file's folder exists and deletes any
 * leftover file. Each public call goes through GetDefinitions, which records the current shared
 * parameter setting, creates an empty scratch file if needed and points Revit at it. The call then
 * finds or creates the group and works in it. Its finally block restores the recorded setting and
 * deletes the scratch file, so every call starts from an empty file.
 */
#region Namespaces

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Linq;
#endregion

namespace sydeTro.RevitPlugin.Model.SharedParameters
{
    internal class sydeTroSharedParameters : IDisposable, IdatBIMSharedParameters
    {
        private const string sydeTro_PARAMETER_GROUP = "sydeTro";

        private FileInfo physicalSharedParametersFile = null;
        private FileInfo originalSharedParameterFile = null;


        private Autodesk.Revit.UI.UIControlledApplication application = null;

        public sydeTroSharedParameters(FileInfo filename, UIControlledApplication application)
        {
            this.application = application;
            // The folder must exist before GetDefinitions can create the scratch file in it.
            if (!filename.Directory.Exists) filename.Directory.Create();
            physicalSharedParametersFile = filename;
            if (physicalSharedParametersFile.Exists) physicalSharedParametersFile.Delete();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// If a definition with this name already exists, compared case-insensitively, its own type
        /// is returned instead of the requested one. Callers can compare the result with the
        /// requested type to detect a mismatch.
        /// </summary>
        public ParameterType EnsureDefinition(string name, ParameterType type)
        {
            try
            {
                var definitions = GetDefinitions();
                var section = EnsuredatBIMSection(definitions);
                var definition = section.Definitions.FirstOrDefault(X => string.Equals(X.Name, name, StringComparison.OrdinalIgnoreCase));
                if (definition == null)
                {
                    definition = section.Definitions.Create(new ExternalDefinitionCreationOptions(name, type));
                }
                return definition.ParameterType;
            }
            finally
            {
                // Puts back the setting recorded by GetDefinitions, using an empty string when
                // there was none. The scratch file is then deleted, which discards anything
                // created during this call.
                application.ControlledApplication.SharedParametersFilename = originalSharedParameterFile == null ? "" : originalSharedParameterFile.FullName;
                if (physicalSharedParametersFile.Exists) physicalSharedParametersFile.Delete();
            }
        }

        public Autodesk.Revit.DB.Definition RetrieveParameterDefinition(string name)
        {
            try
            {
                var definitions = GetDefinitions();
                var section = EnsuredatBIMSection(definitions);
                // Gives null when no definition in the group has this name.
                return section.Definitions.FirstOrDefault(X => string.Equals(X.Name, name, StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                application.ControlledApplication.SharedParametersFilename = originalSharedParameterFile == null ? "" : originalSharedParameterFile.FullName;
                if (physicalSharedParametersFile.Exists) physicalSharedParametersFile.Delete();
            }
        }

        private DefinitionFile GetDefinitions()
        {

            // A blank or whitespace-only setting is recorded as no file, and the finally blocks
            // restore it as an empty string.
            if (string.IsNullOrWhiteSpace(application.ControlledApplication.SharedParametersFilename))
                originalSharedParameterFile = null;
            else
                originalSharedParameterFile = new FileInfo(application.ControlledApplication.SharedParametersFilename);

            // FileInfo caches Exists, so after an earlier delete it must be refreshed, or the file
            // would not be recreated.
            physicalSharedParametersFile.Refresh();
            if (!physicalSharedParametersFile.Exists)
            {
                // Creates a zero-length file and disposes the stream at once, so Revit can open
                // the file afterwards.
                using (var wr = physicalSharedParametersFile.Create())
                {
                }
            }



            // Done after the previous setting is recorded, so the finally blocks in the callers
            // can restore it.
            application.ControlledApplication.SharedParametersFilename = physicalSharedParametersFile.FullName;
            return application.ControlledApplication.OpenSharedParameterFile();
        }

        private DefinitionGroup EnsuredatBIMSection(DefinitionFile definitions)
        {
            // The group is matched by name, ignoring case, and created only when absent, so
            // repeated calls never add a second group.
            DefinitionGroup definitionsGroup = definitions.Groups.ToList().FirstOrDefault(X => string.Equals(X.Name, sydeTro_PARAMETER_GROUP, StringComparison.OrdinalIgnoreCase));
            if (definitionsGroup == null)
                definitionsGroup = definitions.Groups.Create(sydeTro_PARAMETER_GROUP);
            return definitionsGroup;
        }
    }
}
