// Stand-in for Revit's API (Revit cannot be had here): parameters that store their values, shared
// parameter files read from and written to text, and the document's parameter bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public class Parameter
    {
        private static readonly Regex rxValue = new Regex(@"^\s*(?<number>[-+]?\d+(?:[.,]\d+)?)\s*(?<unit>.*?)\s*$");
        private readonly Element element;
        private readonly ForgeTypeId spec;
        private object value;

        internal Parameter(Element element, StorageType storageType, ForgeTypeId spec)
        {
            this.element = element;
            StorageType = storageType;
            this.spec = spec;
        }

        public StorageType StorageType { get; }
        public bool IsReadOnly { get; internal set; }
        public bool HasValue => value != null;

        public string AsString() => value as string;
        public double AsDouble() => value is double number ? number : 0;
        public int AsInteger() => value is int number ? number : 0;

        public bool Set(string text) => StorageType == StorageType.String && Store(text);
        public bool Set(double number) => StorageType == StorageType.Double && Store(number);
        public bool Set(int number) => StorageType == StorageType.Integer && Store(number);

        /// <summary>
        /// Reads "number [symbol]" for a number parameter: a symbol of one of its spec's units, or
        /// none for the spec's first unit. The value is stored in internal units. Text it cannot read
        /// gives false.
        /// </summary>
        public bool SetValueString(string text)
        {
            var match = rxValue.Match(text ?? "");
            if (!match.Success) return false;
            var number = match.Groups["number"].Value.Replace(',', '.');
            var unit = match.Groups["unit"].Value;
            if (StorageType == StorageType.Integer)
                return unit.Length == 0 && int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer) && Set(integer);
            if (StorageType != StorageType.Double) return false;
            var parsed = double.Parse(number, CultureInfo.InvariantCulture);
            if (spec == null) return unit.Length == 0 && Set(parsed);
            // Revit reads a value with no symbol in the document's display units for that spec.
            // This stub takes the spec's first listed unit instead, so "12" for a length is 12 mm
            // here and is stored as 12 / 304.8 ≈ 0.0394 feet.
            var target = UnitUtils.GetValidUnits(spec).FirstOrDefault(X => unit.Length == 0 || FormatOptions.GetValidSymbols(X).Any(Y => Y != SymbolTypeId.Custom && string.Equals(LabelUtils.GetLabelForSymbol(Y), unit, StringComparison.OrdinalIgnoreCase)));
            return target != null && Set(UnitUtils.ConvertToInternalUnits(parsed, target));
        }

        internal Parameter CopyTo(Element target) => new Parameter(target, StorageType, spec) { value = value, IsReadOnly = IsReadOnly };

        private bool Store(object newValue)
        {
            if (IsReadOnly) return false;
            var old = value;
            element.Document.Modify(() => value = old);
            value = newValue;
            return true;
        }
    }

    public abstract class Definition
    {
        protected Definition(string name, ParameterType parameterType)
        {
            Name = name;
            ParameterType = parameterType;
        }

        public string Name { get; }
        public ParameterType ParameterType { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(Guid guid, string name, ParameterType parameterType)
            : base(name, parameterType)
        {
            GUID = guid;
        }

        public Guid GUID { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public ParameterType Type { get; }
    }

    /// <summary>
    /// A shared parameter file: tab-separated GROUP and PARAM lines, written back after each change.
    /// </summary>
    public class DefinitionFile
    {
        private DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal static DefinitionFile Read(string filename)
        {
            var file = new DefinitionFile(filename);
            var groups = new Dictionary<string, DefinitionGroup>();
            foreach (var cols in File.ReadAllLines(filename).Select(X => X.Split('\t')))
            {
                if (cols[0] == "GROUP")
                    file.Groups.Add(groups[cols[1]] = new DefinitionGroup(file, cols[2]));
                // A shared parameter file written by Revit also has META lines. Each of its PARAM
                // lines has a DATACATEGORY column before GROUP and more columns after it. This
                // stub reads and writes only five columns, so it takes the group id from the fifth
                // column, and lines such as META are passed over.
                if (cols[0] == "PARAM")
                    groups[cols[4]].Definitions.Add(new ExternalDefinition(Guid.Parse(cols[1]), cols[2], (ParameterType)Enum.Parse(typeof(ParameterType), cols[3], true)));
            }
            return file;
        }

        internal void Save()
        {
            var lines = new List<string> { "# Fichier de paramètres partagés", "*GROUP\tID\tNAME", "*PARAM\tGUID\tNAME\tDATATYPE\tGROUP" };
            var groups = Groups.ToList();
            for (int i = 0; i < groups.Count; i++)
            {
                lines.Add($"GROUP\t{i + 1}\t{groups[i].Name}");
                lines.AddRange(groups[i].Definitions.OfType<ExternalDefinition>().Select(X => $"PARAM\t{X.GUID}\t{X.Name}\t{X.ParameterType.ToString().ToUpperInvariant()}\t{i + 1}"));
            }
            File.WriteAllLines(Filename, lines);
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile file;
        private readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file)
        {
            this.file = file;
        }

        public DefinitionGroup Create(string name)
        {
            var group = new DefinitionGroup(file, name);
            groups.Add(group);
            file.Save();
            return group;
        }

        internal void Add(DefinitionGroup group) => groups.Add(group);

        public IEnumerator<DefinitionGroup> GetEnumerator() => groups.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file);
        }

        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionFile file;
        private readonly List<Definition> definitions = new List<Definition>();

        internal Definitions(DefinitionFile file)
        {
            this.file = file;
        }

        /// <summary>
        /// A name already in the group throws.
        /// </summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (definitions.Any(X => X.Name == options.Name))
                throw new ArgumentException($"The parameter '{options.Name}' already exists.");
            var definition = new ExternalDefinition(Guid.NewGuid(), options.Name, options.Type);
            definitions.Add(definition);
            file.Save();
            return definition;
        }

        internal void Add(Definition definition) => definitions.Add(definition);

        public IEnumerator<Definition> GetEnumerator() => definitions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CategorySet
    {
        private readonly List<Category> categories = new List<Category>();

        public bool Insert(Category category)
        {
            if (Contains(category)) return false;
            categories.Add(category);
            return true;
        }

        public bool Contains(Category category) => categories.Contains(category);
    }

    public abstract class ElementBinding
    {
        protected ElementBinding(CategorySet categories)
        {
            Categories = categories;
        }

        public CategorySet Categories { get; }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>
    /// The definitions a document binds to categories, one binding per definition name.
    /// </summary>
    public class BindingMap
    {
        private readonly Document document;
        private readonly List<KeyValuePair<Definition, ElementBinding>> bindings = new List<KeyValuePair<Definition, ElementBinding>>();

        internal BindingMap(Document document)
        {
            this.document = document;
        }

        public bool Contains(Definition definition) => IndexOf(definition) >= 0;

        public ElementBinding get_Item(Definition definition) => Contains(definition) ? bindings[IndexOf(definition)].Value : null;

        /// <summary>
        /// False when a definition of that name is already bound.
        /// </summary>
        public bool Insert(Definition definition, ElementBinding binding)
        {
            if (Contains(definition)) return false;
            Put(definition, binding);
            return true;
        }

        public bool ReInsert(Definition definition, ElementBinding binding)
        {
            Put(definition, binding);
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(bindings.ToList());

        internal Definition FindDefinition(Element element, string name)
        {
            return bindings.Where(X => X.Key.Name == name)
                .Where(X => (X.Value is TypeBinding) == (element is ElementType))
                .Where(X => element.Category != null && X.Value.Categories.Contains(element.Category))
                .Select(X => X.Key).FirstOrDefault();
        }

        private int IndexOf(Definition definition) => bindings.FindIndex(X => X.Key.Name == definition.Name);

        private void Put(Definition definition, ElementBinding binding)
        {
            var old = bindings.ToList();
            document.Modify(() => { bindings.Clear(); bindings.AddRange(old); });
            if (Contains(definition)) bindings.RemoveAt(IndexOf(definition));
            bindings.Add(new KeyValuePair<Definition, ElementBinding>(definition, binding));
        }
    }

    public class DefinitionBindingMapIterator
    {
        private readonly List<KeyValuePair<Definition, ElementBinding>> bindings;
        private int position = -1;

        internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, ElementBinding>> bindings)
        {
            this.bindings = bindings;
        }

        public Definition Key => bindings[position].Key;

        public bool MoveNext() => ++position < bindings.Count;
    }
}
