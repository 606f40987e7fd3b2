// Stand-in for Revit's API (Revit cannot be had here): the session, with its documents and the
// shared parameter file setting.
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        internal List<Document> Documents { get; } = new List<Document>();

        public string SharedParametersFilename { get; set; } = "";

        /// <summary>
        /// Null when no file is set or the file is missing; an empty file gives an empty definition
        /// file.
        /// </summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrWhiteSpace(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            return DefinitionFile.Read(SharedParametersFilename);
        }

        /// <summary>
        /// For a host: a new project document, saved at pathName (blank: never saved).
        /// </summary>
        public Document CreateDocument(string pathName)
        {
            var document = new Document(pathName);
            Documents.Add(document);
            return document;
        }
    }

    /// <summary>
    /// The session as the add-in sees it at start-up.
    /// </summary>
    public class ControlledApplication
    {
        private readonly Application application;

        internal ControlledApplication(Application application)
        {
            this.application = application;
        }

        public string SharedParametersFilename
        {
            get => application.SharedParametersFilename;
            set => application.SharedParametersFilename = value;
        }

        public DefinitionFile OpenSharedParameterFile() => application.OpenSharedParameterFile();
    }
}
