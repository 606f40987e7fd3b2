/*
 * Reads parameter definitions from a fixed-name shared parameter file in the given Revit
 * directory. Each read briefly points the application's shared parameter setting at that file and
 * then puts the previous setting back. The constructor caches every definition name for
 * case-insensitive name checks, while FetchIfcSharedParameter opens the file again on each call to
 * get the definition object itself.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace sydeTro.RevitPlugin.Model.SharedParameters
{
    internal class IFCSharedParameters : IIFCSharedParameters
    {
        private const string IFC_SHARED_PARAMETERS_FILE = "IFC Shared Parameters.txt";

        private UIControlledApplication application;
        private string sharedIFCParamFile;
        private List<string> knowIFCParameters = new List<string>();

       public IFCSharedParameters(DirectoryInfo revitMainDirectory, UIControlledApplication application)
        {
            this.application = application;
            var originalSharedParamFile = application.ControlledApplication.SharedParametersFilename;
            // The path is the directory's full name, a backslash and the fixed file name, so the
            // file is expected directly inside that directory.
            sharedIFCParamFile = revitMainDirectory.FullName + "\\" + IFC_SHARED_PARAMETERS_FILE;
            application.ControlledApplication.SharedParametersFilename = sharedIFCParamFile;
            try
            {
                // OpenSharedParameterFile opens whatever file the setting names, so the setting
                // must be switched first; names from every group are flattened into one list.
                knowIFCParameters = this.application.ControlledApplication.OpenSharedParameterFile().Groups.SelectMany(X => X.Definitions).Select(X => X.Name).ToList();
            }
            finally
            {
                // Runs even if opening fails, so the user's setting is restored; a null previous
                // setting is written back as an empty string.
                application.ControlledApplication.SharedParametersFilename = originalSharedParamFile ?? "";
            }
        }

        public bool IsKnownSharedParameter(string parameter)
        {
            // A linear, case-insensitive scan of the names cached in the constructor, so "IfcName"
            // and "IFCNAME" both match.
            return knowIFCParameters.Any(Z => string.Equals(Z, parameter, StringComparison.OrdinalIgnoreCase));
        }

        public ExternalDefinition FetchIfcSharedParameter(string parameter)
        {
            var originalSharedParamFile = application.ControlledApplication.SharedParametersFilename;
            application.ControlledApplication.SharedParametersFilename = sharedIFCParamFile;
            try
            {
                // Gives null when no name matches, or when the matching definition is not an
                // ExternalDefinition.
                return application.ControlledApplication.OpenSharedParameterFile().Groups.SelectMany(X => X.Definitions).FirstOrDefault(X => string.Equals(X.Name, parameter, StringComparison.OrdinalIgnoreCase)) as ExternalDefinition;
            }
            finally
            {
                application.ControlledApplication.SharedParametersFilename = originalSharedParamFile ?? "";
            }
        }
    }
}
