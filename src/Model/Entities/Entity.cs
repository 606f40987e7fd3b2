/*
 * Wraps one ODTHX entity record for the plugin. The constructor turns the record's relations into
 * child entities through a caller-supplied lookup, marks them as layers and sorts them by their
 * layer position. It also strips CDATA wrappers from property values and keeps only media of the
 * two supported types as attachments. The indexer and the other lookup methods find a property by
 * key, ignoring case, and interpret its first item by the declared value type. Each
 * EntityAttachment holds a stream factory that either decodes inline base64 or fetches a URL with
 * the active session token.
 */
using sydeTro.RevitPlugin.Model.Odthx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;

namespace sydeTro.RevitPlugin.Model.Entities
{
	class Entity: IEquatable<Entity>
    {
        /// <summary>
        /// Backing list for attachments. It is filled only in the constructor and exposed through
        /// the read-only wrapper below.
        /// </summary>
        private ObservableCollection<EntityAttachment> attachements = new ObservableCollection<EntityAttachment>();
        /// <summary>
        /// Created lazily by Attachements on first access. Because it wraps the backing collection,
        /// it always reflects that collection's contents.
        /// </summary>
        private ReadOnlyObservableCollection<EntityAttachment> roAttachments = null;
        /// <summary>
        /// Each relation's Ref goes through relationTranslator, and a non-null result becomes a new
        /// Entity built with the same translator. Children are therefore built depth-first before
        /// this entity's own properties are read.
        /// </summary>
        public Entity(EntityType odthxEntity, Func<string, EntityType> relationTranslator)
        {
            entity = odthxEntity;
            if (odthxEntity.relations != null)
                refersEntities = new List<Entity>(odthxEntity.relations.Select(X =>
                {
                    var en = relationTranslator(X.Ref);
                    if (en == null)
                        return null;
                    return new Entity(en, relationTranslator);
                }));
            else
                refersEntities = new List<Entity>();

            //trouble garanteed - the list have to be clean
            refersEntities = refersEntities.Where(X => X != null).ToList();
            // Children are flagged as layers before sorting, so VisualdatBIMProperties applies the
            // layer filter to them.
            refersEntities.Where(X => X != null).ToList().ForEach(X => X.IsUsedAsLayer = true);
            // LINQ OrderBy is stable, so children with equal LAYERPOSITION, including those
            // without it (treated as 0), keep their relation order.
            refersEntities = refersEntities.OrderBy(X => X.LayerPosition).ToList();

            properties = odthxEntity.properties?.ToList() ?? new List<PropertyType>();
            // Each property whose first item contains a CDATA section gets that item replaced by
            // the captured content. For example, "<p><![CDATA[Hello]]></p>" becomes "Hello".
            properties.Where(X => X.Items != null).Where(X => X.Items.Count() > 0).Where(X => rxParseDescriptionContent.IsMatch(X.Items[0].ToString())).ToList().ForEach(X => X.Items[0] = rxParseDescriptionContent.Match(X.Items[0].ToString()).Groups["content"].Value);


            if (odthxEntity.medias != null)
            {
                foreach (var m in odthxEntity.medias)
                {
                    if (m == null)
                        continue;
                    // Media of other types are skipped silently here. The EntityAttachment
                    // constructor would throw on them.
                    if (!EntityAttachment.IsMediaSupported(m))
                        continue;
                    // The attachment builds its download function right away. An unknown Format or
                    // a malformed base64url value throws here and escapes this constructor.
                    this.attachements.Add(new EntityAttachment(m));
                }
            }
        }
        public ReadOnlyObservableCollection<EntityAttachment> Attachements
        {
            get { return this.roAttachments ?? (this.roAttachments = new ReadOnlyObservableCollection<EntityAttachment>(this.attachements)); }
        }
        public bool IsUsedAsLayer { get; set; }

        /// <summary>
        /// The same value is returned for every entity.
        /// </summary>
        public EntityLayerCorePosition LayerCorePosition { get { return EntityLayerCorePosition.Between; } }
        /// <summary>
        /// True once at least one relation resolved to a child entity.
        /// </summary>
        public bool IsLayered { get { return refersEntities.Count() > 0; } }
        public List<Entity> ReferedEntities { get { return refersEntities; } }
        public EntityType Odthx { get { return entity; } }
        public string Id { get { return entity.id; } }
        /// <summary>
        /// Reads the raw value, then HTML-decodes it and replaces reserved characters through
        /// ReplaceSpecialChars.
        /// </summary>
        public string Manufacturer { get { var v = this["frSupplierInformationOfTradeItem"]; return v == null ? null : XmlOverride.ReplaceSpecialChars(v.ToString()); } }
        public string Brand { get { var v = this["brandName"]; return v == null ? null : XmlOverride.ReplaceSpecialChars(v.ToString()); } }
        /// <summary>
        /// Uses the unsanitized values. A missing property formats as empty, so an entity with
        /// neither property yields "-".
        /// </summary>
        public string Name { get { return string.Format("{0}-{1}", this["frSupplierInformationOfTradeItem"], this["brandName"]); } }
        /// <summary>
        /// The LAYERPOSITION property must be typed xtdReal so the indexer returns a boxed double.
        /// A value of "2.7" then truncates to 2.
        /// </summary>
        internal int LayerPosition { get { var v = this[LAYERPOSITION]; return v == null ? 0 : (int)(double)v; } }

        /// <summary>
        /// Returns a typed value: double, DateTime, TimeSpan, bool or string, depending on the
        /// property's declared type. It returns null when the property or its items are absent.
        /// </summary>
        public object this[string property]
        {
            get
            {
                // A blank key is rejected outright rather than treated as "not found".
                if (string.IsNullOrWhiteSpace(property))
                    throw new ArgumentException();
                if (entity.properties == null)
                    return null;

                // With duplicate keys, the first match wins. The comparison ignores case.
                var inner = entity.properties.ToList().FirstOrDefault(X => string.Equals(property, X.key, StringComparison.OrdinalIgnoreCase));

                if (inner == null)
                    return null;

                if (inner.Items == null || inner.Items.Length == 0)
                    return null;

                if (inner.Items[0] is PropertyTypeText)
                    return (inner.Items[0] as PropertyTypeText).Value;

                if(inner.Items[0] is string)
                {
                    // Parsing uses the en-US culture, so "1.5" gives 1.5 whatever the machine's
                    // locale. A malformed value throws FormatException.
                    if (string.Equals(inner.type, DatBIMvalueType.xtdReal.ToString(), StringComparison.OrdinalIgnoreCase))
                        return double.Parse(inner.Items[0].ToString(), en_US);
                    if (string.Equals(inner.type, DatBIMvalueType.xtdDate.ToString(), StringComparison.OrdinalIgnoreCase))
                        return DateTime.ParseExact(inner.Items[0].ToString(), "yyyy-MM-dd", en_US);
                    if (string.Equals(inner.type, DatBIMvalueType.xtdDateTime.ToString(), StringComparison.OrdinalIgnoreCase))
                        return DateTime.ParseExact(inner.Items[0].ToString(), "yyyy-MM-ddTHH:mm:ss", en_US);
                    if (string.Equals(inner.type, DatBIMvalueType.xtdString.ToString(), StringComparison.OrdinalIgnoreCase))
                        return inner.Items[0].ToString();
                    if (string.Equals(inner.type, DatBIMvalueType.xtdTime.ToString(), StringComparison.OrdinalIgnoreCase))
                        return TimeSpan.ParseExact(inner.Items[0].ToString(), @"hh\:mm\:ss", en_US);
                    if (string.Equals(inner.type, DatBIMvalueType.xtdBoolean.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        #region Boolean Properties
                        // Without a unit, a fixed set of literals is matched, ignoring case.
                        // Anything unrecognised counts as false.
                        if (string.IsNullOrEmpty(inner.unit))
                        {
                            //one or more boolean properties are boolean without sydeTro ValueCondition Boolean
                            var val = inner.Items[0].ToString();
                            if (string.Equals(val, "1", StringComparison.OrdinalIgnoreCase))
                                return true;
                            if (string.Equals(val, "0", StringComparison.OrdinalIgnoreCase))
                                return false;
                            if (string.Equals(val, "true", StringComparison.OrdinalIgnoreCase))
                                return true;
                            if (string.Equals(val, "false", StringComparison.OrdinalIgnoreCase))
                                return false;
                            if (string.Equals(val, "oui", StringComparison.OrdinalIgnoreCase))
                                return true;
                            if (string.Equals(val, "non", StringComparison.OrdinalIgnoreCase))
                                return false;
                            if (string.Equals(val, "yes", StringComparison.OrdinalIgnoreCase))
                                return true;
                            if (string.Equals(val, "no", StringComparison.OrdinalIgnoreCase))
                                return false;
                            return false;
                        }

                        // With a unit, it must hold exactly a "true|false" pair of labels, and the
                        // value is true only when it equals the first label. For example, unit
                        // "Oui|Non" with value "oui" gives true, and "Non" gives false. A unit
                        // that splits into any other number of parts gives false.
                        var trues = inner.unit.Split('|').ToList();

                        if (trues.Count() != 2)
                            return false;
                        var success = string.Equals(inner.Items[0].ToString(), (trues)[0], StringComparison.OrdinalIgnoreCase);
                        return success;
                        #endregion
                    }
                }

                if (inner.Items[0] is PropertyTypeText)
                    return (inner.Items[0] as PropertyTypeText).Value;

                // Items of undeclared or unmatched types fall back to their string form.
                return inner.Items[0].ToString();
            }
        }

        /// <summary>
        /// Returns the raw property record using the same case-insensitive, first-match lookup as
        /// the indexer. No value conversion is applied.
        /// </summary>
        public PropertyType GetOdthxProperty(String key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException();
            if (entity.properties == null)
                return null;

            var prop = entity.properties.ToList().FirstOrDefault(X => string.Equals(key, X.key, StringComparison.OrdinalIgnoreCase));
            return prop;
        }

        /// <summary>
        /// Produces display text: the first item's value followed by the unit after a space. For
        /// example, "12" with unit "mm" gives "12 mm". It returns null when the property is
        /// missing, but an empty string when the property has no items.
        /// </summary>
        public string GetFormatedValue(string property)
        {
            if (string.IsNullOrWhiteSpace(property))
                throw new ArgumentException();
            if (entity.properties == null)
                return null;

            var inner = entity.properties.ToList().FirstOrDefault(X => string.Equals(property, X.key, StringComparison.OrdinalIgnoreCase));

            if (inner == null)
                return null;

            String ret = String.Empty;

            if (inner.Items == null || inner.Items.Length == 0)
                return ret;

            if (inner.Items[0] is PropertyTypeText)
                return (inner.Items[0] as PropertyTypeText).Value + (string.IsNullOrWhiteSpace(inner.unit) ? "" : " " + inner.unit);

            return inner.Items[0].ToString() + (string.IsNullOrWhiteSpace(inner.unit) ? "" : " " + inner.unit);
        }

        /// <summary>
        /// Returns the property's display name, which can differ from its key, or null when the
        /// property is missing.
        /// </summary>
        public String GetExportName(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException();
            if (entity.properties == null)
                return null;

            var inner = entity.properties.ToList().FirstOrDefault(X => string.Equals(key, X.key, StringComparison.OrdinalIgnoreCase));
            if (inner == null)
                return null;
            return inner.name;
        }

        /// <summary>
        /// Pairs each key with its name, keeping only properties that have a non-blank name.
        /// </summary>
        public List<Tuple<string, string>> VisualProperties
        {
            get
            {
                if (entity.properties == null || entity.properties.Length == 0)
                    return new List<Tuple<string, string>>();
                return entity.properties.Where(X => !string.IsNullOrWhiteSpace(X.name)).Select(X => new Tuple<string, string>(X.key, X.name)).ToList();
            }
        }

        public List<Tuple<string, string>> VisualdatBIMProperties
        {
            get
            {
                if (entity.properties == null || entity.properties.Length == 0)
                    return new List<Tuple<string, string>>();

                // A layer drops material properties, whose values come from its parent, and IFC
                // properties. A non-layer drops type properties and IFC properties instead.
                if (IsUsedAsLayer)
                    //a layer has to be mapped by its size, the material is taken from the parent ou the widht parameter isn't usefull
                    return entity.properties.Where(X => !MaterialParameterMapping.IsKnownMaterialProperty(X)).Where(X => !ParameterMapping.IsKnowIfcProperty(X)).Where(X => !string.IsNullOrWhiteSpace(X.name)).Select(X => new Tuple<string, string>(X.key, X.name)).ToList();

                return entity.properties.Where(X => !ParameterMapping.IsKnowTypeProperty(X)).Where(X => !ParameterMapping.IsKnowIfcProperty(X)).Where(X => !string.IsNullOrWhiteSpace(X.name)).Select(X => new Tuple<string, string>(X.key, X.name)).ToList();
            }
        }

        /// <summary>
        /// Lists the keys of IFC properties only, the complement of the IFC filter used above.
        /// </summary>
        public List<string> IFCdatBIMProperties
        {
            get
            {
                if (entity.properties == null || entity.properties.Length == 0)
                    return new List<string>();
                return entity.properties.Where(X => ParameterMapping.IsKnowIfcProperty(X)).Select(X => X.key).ToList();
            }
        }

        public List<string> Properties
        {
            get
            {
                if (entity.properties == null || entity.properties.Length == 0)
                    return new List<string>();
                // Properties with an empty key are left out.
                return entity.properties.Where(X => !string.IsNullOrEmpty(X.key)).Select(X => X.key).ToList();
            }
        }

        /// <summary>
        /// Equality depends only on Id, and GetHashCode below uses Id too, so entities work as keys
        /// in hash-based collections.
        /// </summary>
        public bool Equals(Entity other)
        {
            if (other == null)
                return false;
            return Id.Equals(other.Id);
        }

        public override Int32 GetHashCode()
        {
            return Id.GetHashCode();
        }

        const String PROPERTY_DESCRIPTION = "longEntityDescription";
        /// <summary>
        /// Property key read by LayerPosition to order layers.
        /// </summary>
        const String LAYERPOSITION = "LAYERPOSITION";

        /// <summary>
        /// The lazy quantifiers make the capture stop at the first "]]&gt;" after the first
        /// "&lt;![CDATA[".
        /// </summary>
        private static Regex rxParseDescriptionContent = new Regex(".*?<!\\[CDATA\\[(?<content>.*?)\\]\\]>.*?");
        /// <summary>
        /// Fixed culture so that numbers and dates parse the same on every machine.
        /// </summary>
        private static CultureInfo en_US = new CultureInfo("en-US");
        /// <summary>
        /// Child entities resolved from relations, filtered for nulls and ordered by layer
        /// position.
        /// </summary>
        private List<Entity> refersEntities;
        /// <summary>
        /// Copy of the record's property list, filled in the constructor. The lookups read
        /// entity.properties directly.
        /// </summary>
        private List<PropertyType> properties;
        private EntityType entity;
    }

    /// <summary>
    /// String sanitising extension used for manufacturer and brand text.
    /// </summary>
    static class XmlOverride
    {
        /// <summary>
        /// HTML entities are decoded first, so an encoded reserved character is also replaced. For
        /// example, "A&amp;amp;B:C" becomes "A&amp;B_C".
        /// </summary>
        public static string ReplaceSpecialChars(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            input = System.Net.WebUtility.HtmlDecode(input);
            char[] Invalids = { '\\', ':', '{', '}', '[', ']', '|', ';', '<', '>', '?', '\'', '~' };
            Invalids.ToList().ForEach(X => 
            {
                input = input.Replace(X, '_');
            });
            return input;
        }
    }

    public class EntityAttachment
    {
        private string name;
        private SupportedEntityAttachmentType attachmentType;
        private Func<System.IO.Stream> download;

        /// <summary>
        /// Only media of type "obj/rvt" or "obj/rfa", ignoring case, are accepted.
        /// </summary>
        public static bool IsMediaSupported(MediaType media)
        {
            if (string.Equals(media.Type, "obj/rvt", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(media.Type, "obj/rfa", StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }
        public EntityAttachment(MediaType media)
        {
            if (!IsMediaSupported(media))
                throw new ArgumentException();
            // A missing media name is replaced by a fixed placeholder message.
            name = string.IsNullOrEmpty(media.Name) ? "XML ne contient pas le nom du média ou la propriété, veuillez ajouter" : media.Name ;
            if(string.Equals(media.Type, "obj/rvt", StringComparison.OrdinalIgnoreCase))
                attachmentType = SupportedEntityAttachmentType.Rvt;
            if (string.Equals(media.Type, "obj/rfa", StringComparison.OrdinalIgnoreCase))
                attachmentType = SupportedEntityAttachmentType.Rfa;

            // The choice of download strategy, and any base64url decoding, happens now. The
            // returned function does the transfer only when it is invoked.
            download = GenerateDownloadFunction(media);
        }
        public string Name => name;
        public SupportedEntityAttachmentType AttachmentType => attachmentType;
        public Func<System.IO.Stream> Download => download;

        /// <summary>
        /// Selects a stream factory from the media Format, ignoring case, and throws
        /// NotSupportedException for any other format.
        /// </summary>
        private Func<System.IO.Stream> GenerateDownloadFunction(MediaType media)
        {
            if (string.Equals(media.Format, "url", StringComparison.OrdinalIgnoreCase))
                return GenerateDownloadFunctionFromURL(media.Value.ToString());

            if(string.Equals(media.Format, "base64url", StringComparison.OrdinalIgnoreCase))
            {
                // Converts the URL-safe alphabet back to standard base64 before decoding.
                var mod = media.Value.Replace('_', '/').Replace('-', '+');
                // Padding is restored from the length. A 6-character value (6 % 4 = 2) gets "==",
                // and a 7-character one gets "=". A remainder of 0 needs none, and a remainder of
                // 1 is left for FromBase64String to reject.
                switch(media.Value.Length % 4)
                {
                    case 2:
                        mod += "==";
                        break;
                    case 3:
                        mod += "=";
                        break;
                }
                var bytes = System.Convert.FromBase64String(mod);
                // The decoded bytes are read as ASCII text and used as the download URL.
                return GenerateDownloadFunctionFromURL(System.Text.Encoding.ASCII.GetString(bytes));
            }

            // Decoding is deferred, so each call decodes the value again and returns a fresh
            // stream positioned at the start.
            if (string.Equals(media.Format, "base64", StringComparison.OrdinalIgnoreCase))
                return new Func<System.IO.Stream>(() =>
                {
                    System.IO.MemoryStream memory = new System.IO.MemoryStream();
                    var content = System.Convert.FromBase64String(media.Value);
                    memory.Write(content, 0, content.Length);
                    memory.Seek(0, System.IO.SeekOrigin.Begin);
                    return memory;
                });

            throw new NotSupportedException();
        }

        /// <summary>
        /// Each invocation performs its own GET, so the caller owns each returned stream and
        /// repeated calls download again.
        /// </summary>
        private Func<System.IO.Stream> GenerateDownloadFunctionFromURL(string v)
        {
            return new Func<System.IO.Stream>(() =>
            {
                // The application state is resolved at call time, so the token that is active when
                // the download runs is the one sent.
                var state = ServiceLocator.Instance.Resolve<States.IApplicationState>();
                var request = System.Net.WebRequest.Create(v);
                request.Headers.Add("x-auth-token", state.ActiveToken.Token);
                request.Method = "GET";
                try
                {

                
                    var op = request.GetResponse();
                    var response = op as System.Net.HttpWebResponse;
                    // A non-OK status is turned into a plain Exception after the response is
                    // disposed.
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        response.Dispose();
                        throw new Exception("unforeseen result");
                    }
                    using (var stream = response.GetResponseStream())
                    {
                        System.IO.MemoryStream memory = new System.IO.MemoryStream();
                        // The body is copied in 1 MiB chunks until Read returns 0, so the whole
                        // file ends up in memory.
                        byte[] buffer = new byte[1024 * 1024];
                        int len = stream.Read(buffer, 0, buffer.Length);
                        while (len > 0)
                        {
                            memory.Write(buffer, 0, len);
                            len = stream.Read(buffer, 0, buffer.Length);
                        }
                        
                        // Rewinds the stream so the caller reads from the first byte.
                        memory.Seek(0, System.IO.SeekOrigin.Begin);
                        
                        return memory;
                    }
                }
                catch(System.Net.WebException)
                {
                    // WebException, which the framework raises for failed HTTP status codes and
                    // network errors, reaches the caller unchanged.
                    throw;
                }
            });
        }
    }
}
