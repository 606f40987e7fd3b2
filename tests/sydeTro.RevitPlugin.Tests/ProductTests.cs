/*
 * Checks how a product written in the open-dthx XML format becomes an Entity, and what reads that
 * Entity: the browser's download handler, the detail view model, the typed indexer of Entity, the
 * catalogue and the classification extension methods. Host.LoadProduct and Host.Product supply the
 * sample products used in most tests. Several tests call new Host() and drop the instance before
 * they resolve shared services or load products, so they rely on the effects of its constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.Model.Catalog;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Odthx;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.ViewModel;
using Xunit;

namespace sydeTro.RevitPlugin.Tests
{
    /// <summary>
    /// A downloaded product, its detail; and the catalogue rules they rest on.
    /// </summary>
    public class ProductTests
    {
        /// <summary>
        /// One product entity with a wall classification code, followed by two entities that carry
        /// only a LAYERPOSITION. The layer at position 2 comes before the layer at position 1, so
        /// the download test can show that layers come out sorted by position rather than in
        /// document order.
        /// </summary>
        private const string LayeredProduct = @"<opendthx xmlns=""http://www.opendthx.org/open-dthx""><entities>
<entity id=""P1""><classes><class>sydeTro:05.05.01</class></classes><properties>
<property key=""frSupplierInformationOfTradeItem"" type=""xtdString""><value>Acme: Murs</value></property>
<property key=""brandName"" type=""xtdString""><value>Duo</value></property></properties></entity>
<entity id=""P1-B""><properties><property key=""LAYERPOSITION"" type=""xtdReal""><value>2</value></property></properties></entity>
<entity id=""P1-A""><properties><property key=""LAYERPOSITION"" type=""xtdReal""><value>1</value></property></properties></entity>
</entities></opendthx>";

        /// <summary>
        /// Builds a property whose name equals its key and whose only item is the raw string. The
        /// boolean cases below use unit to give the two words for true and false, separated by a
        /// bar.
        /// </summary>
        private static PropertyType Property(string key, string type, string value, string unit = null) =>
            new PropertyType { key = key, name = key, type = type, unit = unit, Items = new object[] { value } };

        /// <summary>
        /// Wraps one code as an entity's single class, which is the input the category extension
        /// methods read.
        /// </summary>
        private static EntityTypeClass[] Classes(string code) => new[] { new EntityTypeClass { Value = code } };

        [Fact]
        public void DownloadedProductXmlOpensTheProductAndLeavesTheCatalogEmpty()
        {
            // Only the constructor's effects matter here, because the instance is not kept.
            new Host();
            // The portal URL given here is what the event must hand back as PreviousUrl.
            var browser = new BrowserViewModel(new AccessToken { Token = "t" }, new Model.Portals.Portal { Url = "http://localhost/portal/1/" });
            BrowserViewModel.DownloadEventArgs downloaded = null;
            // If HandleDownload raises no event, downloaded stays null and the asserts below fail
            // on a null reference.
            browser.DownloadedEntity += (s, e) => downloaded = e;

            // The second argument is a Content-Disposition value that names an .xml file.
            browser.HandleDownload(new MemoryStream(Encoding.UTF8.GetBytes(LayeredProduct)), "attachment; filename=\"P1.xml\"");

            // The name joins the supplier value and brandName with a hyphen. Manufacturer keeps
            // the supplier value but turns its colon into an underscore.
            Assert.Equal("Acme: Murs-Duo", downloaded.theEntity.Name);
            Assert.Equal("Acme_ Murs", downloaded.theEntity.Manufacturer);
            // P1-A (position 1) comes before P1-B (position 2) even though the XML lists them the
            // other way round.
            Assert.Equal(new[] { "P1-A", "P1-B" }, downloaded.theEntity.ReferedEntities.Select(X => X.Id));
            Assert.Equal("http://localhost/portal/1/", downloaded.PreviousUrl);
            // The product reaches only the event, so the catalogue resolved from the locator stays
            // empty.
            Assert.Empty(ServiceLocator.Instance.Resolve<ICatalog>().AvailableEntities);
        }

        [Fact]
        public void DetailListsTheParametersPhotoAndDescription()
        {
            new Host();
            var wall = Host.LoadProduct("MUR-BETON-200");

            var detail = new EntityDetailViewModel(wall);
            // The first referred entity of the sample wall is one of its layers.
            var layerDetail = new EntityDetailViewModel(wall.ReferedEntities[0]);

            // urlPhoto is not listed among the parameters; it appears as ImageUri instead,
            // resolved against Host.BaseUrl.
            Assert.DoesNotContain(detail.Parameters, X => X.Key == "urlPhoto");
            // brandName on the wall, and THICKNESS and Comments on the layer, are expected to be
            // auto-mapped, while FireRating is not.
            Assert.True(detail.Parameters.Single(X => X.Key == "brandName").IsAutoMapped);
            Assert.False(detail.Parameters.Single(X => X.Key == "FireRating").IsAutoMapped);
            // Values are shown with their unit: 3500 with unit mm reads as "3500 mm".
            Assert.Equal("3500 mm", detail.Parameters.Single(X => X.Key == "wallHeightMax").Value);
            Assert.True(layerDetail.Parameters.Single(X => X.Key == "THICKNESS").IsAutoMapped);
            Assert.True(layerDetail.Parameters.Single(X => X.Key == "Comments").IsAutoMapped);
            Assert.Equal(new Uri(Host.BaseUrl + "media/murbloc.png"), detail.ImageUri);
            // The description is expected to be wrapped in a BODY element around the product's
            // HTML.
            Assert.Contains("<BODY><p>Mur porteur en béton", detail.Description);
        }

        [Fact]
        public void EntityReadsEachValueType()
        {
            var entity = new Entity(new EntityType
            {
                id = "E",
                properties = new[]
                {
                    Property("real", "xtdReal", "2.5"),
                    Property("flag", "xtdBoolean", "oui"),
                    Property("with", "xtdBoolean", "Avec", "avec|sans"),
                    Property("without", "xtdBoolean", "sans", "avec|sans"),
                    Property("date", "xtdDate", "2027-09-01"),
                    Property("stamp", "xtdDateTime", "2027-09-01T08:30:00"),
                    Property("time", "xtdTime", "01:30:00"),
                    Property("description", "xtdString", "<![CDATA[<p>Béton</p>]]>"),
                }
            }, X => null);

            // Each xtd type maps to its own CLR type: xtdReal to double, xtdBoolean to bool,
            // xtdDate and xtdDateTime to DateTime, xtdTime to TimeSpan, and xtdString to string.
            Assert.Equal(2.5, entity["real"]);
            // With no unit, the word "oui" reads as true.
            Assert.Equal(true, entity["flag"]);
            // "Avec" matches the word before the bar even though its case differs, so it reads as
            // true; "sans" matches the word after the bar and reads as false.
            Assert.Equal(true, entity["with"]);
            Assert.Equal(false, entity["without"]);
            Assert.Equal(new DateTime(2027, 9, 1), entity["date"]);
            Assert.Equal(new DateTime(2027, 9, 1, 8, 30, 0), entity["stamp"]);
            Assert.Equal(new TimeSpan(1, 30, 0), entity["time"]);
            // The CDATA wrapper is removed, leaving only the HTML inside it.
            Assert.Equal("<p>Béton</p>", entity["description"]);
            // An entity without properties reads a missing key as null rather than throwing.
            Assert.Null(new Entity(new EntityType { id = "bare" }, X => null)["real"]);
        }

        [Fact]
        public void CatalogKeepsADuplicateOnceWithItsLayers()
        {
            var catalog = new Catalog();
            catalog.AddEntityFromStream(Host.Product("MUR-BETON-200"));
            // Adding the same product stream a second time must not add a second entity.
            catalog.AddEntityFromStream(Host.Product("MUR-BETON-200"));

            var wall = Assert.Single(catalog.AvailableEntities);
            Assert.Equal(new[] { "MUR-BETON-200-L1", "MUR-BETON-200-L2" }, wall.ReferedEntities.Select(X => X.Id));
            // Loading through the catalogue flags each layer with IsUsedAsLayer.
            Assert.All(wall.ReferedEntities, X => Assert.True(X.IsUsedAsLayer));
        }

        [Fact]
        public void ClassificationCodesTranslateToCategories()
        {
            // Each code maps to exactly one Revit category, and a bare BuiltInCategory name such
            // as OST_Doors is accepted as it stands.
            Assert.Equal(BuiltInCategory.OST_Walls, Assert.Single(Classes("sydeTro:05.05.01").TranslateToCategory()));
            Assert.Equal(BuiltInCategory.OST_Rooms, Assert.Single(Classes("sydeTro:09.01.01").TranslateToCategory()));
            Assert.Equal(BuiltInCategory.OST_Doors, Assert.Single(Classes("OST_Doors").TranslateToCategory()));
            // An unknown code gives an empty result instead of an error.
            Assert.Empty(Classes("sydeTro:42.01").TranslateToCategory());
            // The 99.00.12 code counts as a material classification, and the wall code does not.
            Assert.True(Classes("sydeTro:99.00.12").IsMaterialClassification());
            Assert.False(Classes("sydeTro:05.05.01").IsMaterialClassification());
        }
    }
}
