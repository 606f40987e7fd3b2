/*
 * Runs the plug-in's Revit-side work against a Host: turning a layered product into a wall type
 * with a compound structure, writing product values onto a room, downloading attachments, opening
 * an imported project, building layer materials and mapping unit symbols. Every edit to a document
 * runs inside host.InTransaction or an explicit Transaction. Lengths are compared in Revit's
 * internal feet, so each millimetre value is divided by 304.8. TokenState gives the locator a
 * signed-in token without opening a window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using sydeTro.RevitPlugin.Model.Attachments;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Materials;
using sydeTro.RevitPlugin.Model.Odthx;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.Model.SharedParameters;
using sydeTro.RevitPlugin.Model.Types;
using sydeTro.RevitPlugin.Model.UnitsAndConvertion;
using sydeTro.RevitPlugin.States;
using Xunit;

namespace sydeTro.RevitPlugin.Tests
{
    /// <summary>
    /// On the Revit stand-in: types, rooms and attachments; and the material and
    /// unit rules they rest on.
    /// </summary>
    public class RevitTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own Host.
        /// </summary>
        private readonly Host host = new Host();

        [Fact]
        public void LayeredProductBecomesATypeWithItsParametersAndLayers()
        {
            // The parent has one structure layer 1 foot wide and an interior end cap. The
            // generated type must keep the end cap but replace the layers.
            var structure = CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer> { new CompoundStructureLayer(1, MaterialFunctionAssignment.Structure, ElementId.InvalidElementId) });
            structure.EndCap = EndCapCondition.Interior;
            // The colon in the parent type's name must become an underscore in the new type's
            // name.
            var parent = new HostObjAttributes(host.Document, BuiltInCategory.OST_Walls, "Mur de base", "Générique: 300 mm", structure);
            var wall = Host.LoadProduct("MUR-BETON-200");

            Tuple<ElementType, string> result = null;
            host.InTransaction(() =>
            {
                // GenerateType returns the new type together with a message. SetTypeStructure then
                // rebuilds the layers of that returned type, so it must run second.
                result = TypeGenerator.GenerateType(wall, parent, host.App);
                TypeGenerator.SetTypeStructure((HostObjAttributes)result.Item1, wall, host.App);
            });

            var created = (HostObjAttributes)result.Item1;
            // The name is the parent type name, " - ", the ALL_MODEL_MANUFACTURER value, and then
            // the ALL_MODEL_MODEL value in parentheses.
            Assert.Equal("Générique_ 300 mm - Murbloc 200 (Béton & Cie)", created.Name);
            // An empty message means no parameter conflict was reported.
            Assert.Equal("", result.Item2);
            Assert.Equal("MUR-BETON-200", created.LookupParameter("Id").AsString());
            // 3500 mm in feet is 3500 / 304.8 ≈ 11.4829, compared to six decimals.
            Assert.Equal(3500 / 304.8, created.LookupParameter("Hauteur maximale").AsDouble(), 6);
            Assert.Equal("REI 120", created.LookupParameter("FireRating").AsString());
            // A yes/no parameter reads as the integer 1 for true.
            Assert.Equal(1, created.LookupParameter("IsExternal").AsInteger());
            Assert.Equal("Murbloc 200", created.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
            Assert.Equal("Béton & Cie", created.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString());
            // The parent type is left as it was, and its Id parameter has no string value.
            Assert.Null(parent.LookupParameter("Id").AsString());

            var layers = created.GetCompoundStructure().GetLayers();
            // Layers come in position order: 200 mm of structure, then 100 mm of insulation, each
            // expressed in feet.
            Assert.Equal(200 / 304.8, layers[0].Width, 6);
            Assert.Equal(100 / 304.8, layers[1].Width, 6);
            Assert.Equal("Structure, Insulation", string.Join(", ", layers.Select(X => X.Function)));
            // Each layer's material is named with the ALL_MODEL_MODEL value, a hyphen, and then
            // the layer's material name.
            Assert.Equal(new[] { "Béton & Cie-Béton armé", "Béton & Cie-Laine de roche" }, layers.Select(X => host.Document.GetElement(X.MaterialId).Name));
            Assert.Equal(EndCapCondition.Interior, created.GetCompoundStructure().EndCap);
            // The rebuilt structure has no exterior shell layers.
            Assert.Equal(0, created.GetCompoundStructure().GetNumberOfShellLayers(ShellLayerType.Exterior));
        }

        [Fact]
        public void RoomsGetTheProductParametersAndConflictsAreReported()
        {
            var room = new Room(host.Document, "Salle 101");
            var product = Host.LoadProduct("SALLE-CLASSE");
            // Binding "Surface minimale" to rooms as Text beforehand makes it clash with the
            // product, which defines it as Area.
            host.InTransaction(() => Category.GetCategory(host.Document, BuiltInCategory.OST_Rooms).SetParameterInstanceBinding("Surface minimale", host.App, ParameterType.Text));

            string log = null;
            // The call writes the product's values onto the room instance and returns a log of
            // conflicts.
            host.InTransaction(() => log = product.AnnotateTypeWithinInstanceParameters(room, host.App));

            Assert.Contains("'Surface minimale' is defined within XML as 'Area', the project defines this parameter as 'Text'", log);
            Assert.Equal("SALLE-CLASSE", room.LookupParameter("Id").AsString());
            Assert.Equal("30 élèves", room.LookupParameter("Effectif").AsString());
            Assert.Equal(1, room.LookupParameter("Éclairage naturel").AsInteger());
            // Despite the conflict, the value is still written, as the text "50" in the existing
            // Text parameter.
            Assert.Equal("50", room.LookupParameter("Surface minimale").AsString());
        }

        [Fact]
        public void AttachmentsDownloadFromUrlAndBase64()
        {
            // Registers a token from a portal login before any download is attempted.
            ServiceLocator.Instance.Register<IApplicationState>(new TokenState(host.Portals.Login("paul", "porte2024", true).Item2));
            var door = Host.LoadProduct("PORTE-BOIS-90");
            var expected = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "attachments", "porte-chene-90.rfa"));
            var url = Host.BaseUrl + "attachments/porte-chene-90.rfa";
            // Builds the base64url form of the URL: standard Base64 with the padding removed and
            // '+' and '/' replaced by '-' and '_'.
            var base64url = Convert.ToBase64String(Encoding.ASCII.GetBytes(url)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

            // Three routes to the same bytes: the product's own attachment, a base64url-encoded
            // URL that is fetched, and the file content given inline as base64.
            var downloads = new[]
            {
                door.Attachements.Single(),
                new EntityAttachment(new MediaType { Type = "obj/rvt", Format = "base64url", Value = base64url }),
                new EntityAttachment(new MediaType { Type = "obj/rvt", Format = "base64", Value = Convert.ToBase64String(expected) }),
            };

            foreach (var attachment in downloads)
                Assert.Equal(expected, ((MemoryStream)attachment.Download()).ToArray());
            // The product's attachment is recognised as an Rfa family.
            Assert.Equal(SupportedEntityAttachmentType.Rfa, downloads[0].AttachmentType);
        }

        [Fact]
        public void ImportedProjectIsOpenedAndItsMatchingTypesReplaced()
        {
            var file = Path.Combine(Path.GetTempPath(), "sydeTro-tests", "Porte.rvt");
            // The project is created at the same path that the import writes to.
            var project = host.App.Application.CreateDocument(file);
            // The two door types share a family and differ only in their name and model value.
            // Only the first is expected to take the product's values.
            var matching = new ElementType(project, BuiltInCategory.OST_Doors, "Porte simple", "0915 x 2134 mm");
            var other = new ElementType(project, BuiltInCategory.OST_Doors, "Porte simple", "Autre");
            // Only the first type has a width parameter, which the import fills from the product.
            matching.AddParameter(BuiltInParameter.FAMILY_WIDTH_PARAM, StorageType.Double, SpecTypeId.Length);
            // Setting parameters on the project needs an open transaction.
            using (var t = new Transaction(project, "modèle"))
            {
                t.Start();
                matching.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set("MENUISERIES");
                other.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set("AUTRE");
                t.Commit();
            }

            // The test expects the stream's bytes to be written to the file, the project to become
            // the active document, and the first door type to be annotated.
            AttachmentImporter.ImportRvtFileAndAttachProperties(new MemoryStream(new byte[] { 1, 2, 3 }), Host.LoadProduct("PORTE-BOIS-90"), file);

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
            Assert.Same(project, host.App.ActiveUIDocument.Document);
            Assert.Equal("PORTE-BOIS-90", matching.LookupParameter("Id").AsString());
            // A width of 900 mm in feet is 900 / 304.8 ≈ 2.9528.
            Assert.Equal(900 / 304.8, matching.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM).AsDouble(), 6);
            Assert.Null(other.LookupParameter("Id").AsString());
            // The import closes the plug-in window exactly once.
            Assert.Equal(1, host.Windows.Closed);
        }

        [Fact]
        public void LayerMaterialGetsItsAssetsOnceAndIsReused()
        {
            var layers = Host.LoadProduct("MUR-BETON-200").ReferedEntities;
            var library = new MaterialLib();
            ElementId first = null, again = null, second = null;
            host.InTransaction(() =>
            {
                // Calling EnsureMaterial twice for the same layer must return the same element,
                // not a second material.
                first = library.EnsureMaterial(layers[0], host.App);
                again = library.EnsureMaterial(layers[0], host.App);
                second = library.EnsureMaterial(layers[1], host.App);
            });

            var material = (Material)host.Document.GetElement(first);
            // The material's assets are separate PropertySetElements, looked up by their ids.
            var thermal = (PropertySetElement)host.Document.GetElement(material.ThermalAssetId);
            var structural = (PropertySetElement)host.Document.GetElement(material.StructuralAssetId);
            Assert.Equal(first, again);
            // The first layer gets a solid thermal asset and a concrete structural asset.
            Assert.Equal(ThermalMaterialType.Solid, thermal.GetThermalAsset().ThermalMaterialType);
            Assert.Equal(2.3, thermal.get_Parameter((BuiltInParameter)(-1152308)).AsDouble());
            Assert.Equal(StructuralAssetClass.Concrete, structural.GetStructuralAsset().StructuralAssetClass);
            Assert.Equal("C25/30", material.get_Parameter((BuiltInParameter)(-1010106)).AsString());
            // The second layer gets no structural asset, so its id is InvalidElementId.
            Assert.Equal(ElementId.InvalidElementId, ((Material)host.Document.GetElement(second)).StructuralAssetId);
        }

        [Fact]
        public void UnitsMatchTheirSymbolsAndSuperscriptsAsDigits()
        {
            // UnitAsParameterType returns a parameter type together with the unit to convert with,
            // or null for an unknown symbol.
            var millimeters = "mm".UnitAsParameterType();
            // "m2", written with a plain digit, is read as square metres.
            var squareMeters = "m2".UnitAsParameterType();

            Assert.Equal(ParameterType.Length, millimeters.Item1);
            // 25.4 mm converts to 25.4 / 304.8 ≈ 0.0833 feet, which shows the returned unit is
            // millimetres.
            Assert.Equal(25.4 / 304.8, UnitUtils.ConvertToInternalUnits(25.4, millimeters.Item2), 9);
            Assert.Equal(ParameterType.Area, squareMeters.Item1);
            // A symbol with no mapping, such as dB, gives null.
            Assert.Null("dB".UnitAsParameterType());
        }

        /// <summary>
        /// Hands the token of a sign-in: ApplicationState reaches one only through WPF windows.
        /// </summary>
        private class TokenState : IApplicationState
        {
            public TokenState(AccessToken token)
            {
                ActiveToken = token;
            }

            public AccessToken ActiveToken { get; }
            public ApplicationState.ApplicationStateState State => ApplicationState.ApplicationStateState.PortalActive;
            public string ActiveUser => null;
            public string ActivePassword => null;
            public IEnumerable<Model.Portals.Portal> AvailablePortals => Enumerable.Empty<Model.Portals.Portal>();
            /// <summary>
            /// State changes and disconnecting are ignored, so the token given to the constructor
            /// never changes.
            /// </summary>
            public void ChangeState(ApplicationState.ApplicationStateState state) { }
            public void Disconnect() { }
            public bool CanOpenDialog() => true;
            public void OpenPlugin() { }
            /// <summary>
            /// Token validation always succeeds without asking the portal.
            /// </summary>
            public bool ValidateToken() => true;
        }
    }
}
