// Stand-in for Revit's API (Revit cannot be had here): a document holding its elements and
// parameter bindings in memory, transactions that undo what they did on roll-back, collectors and
// compound structures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        private int nextId = 1000;

        internal Document(string pathName)
        {
            PathName = pathName ?? "";
            ParameterBindings = new BindingMap(this);
        }

        /// <summary>
        /// Blank for a document never saved.
        /// </summary>
        public string PathName { get; }
        public BindingMap ParameterBindings { get; }
        internal Transaction OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => elements.Values.ToList();

        public Element GetElement(ElementId id) => elements.TryGetValue(id.IntegerValue, out var found) ? found : null;

        /// <summary>
        /// Loads a family named after the file, with one type of the same name. The stand-in does not
        /// read family files. A family already loaded gives false and a null family.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            var name = Path.GetFileNameWithoutExtension(filename);
            if (!File.Exists(filename) || elements.Values.OfType<Family>().Any(X => X.Name == name)) return false;
            Modify(null);
            family = new Family(this, name, new[] { name });
            return true;
        }

        internal void Add(Element element)
        {
            element.Id = new ElementId(nextId++);
            elements.Add(element.Id.IntegerValue, element);
            if (OpenTransaction != null) OpenTransaction.Record(() => elements.Remove(element.Id.IntegerValue));
        }

        /// <summary>
        /// Every change goes through here: outside a transaction it throws, inside one its undo is
        /// recorded.
        /// </summary>
        internal void Modify(Action undo)
        {
            if (OpenTransaction == null)
                throw new InvalidOperationException("Modification of the document is forbidden outside of a transaction.");
            if (undo != null) OpenTransaction.Record(undo);
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private readonly Stack<Action> undo = new Stack<Action>();
        private TransactionStatus status = TransactionStatus.Uninitialized;

        /// <summary>
        /// The name is ignored here, while Revit keeps it as the transaction's name, the one shown
        /// in its undo list.
        /// </summary>
        public Transaction(Document document, string name)
        {
            this.document = document;
        }

        public TransactionStatus Start()
        {
            if (document.OpenTransaction != null)
                throw new InvalidOperationException("Another transaction is already open on this document.");
            document.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction is not started.");
            undo.Clear();
            document.OpenTransaction = null;
            return status = TransactionStatus.Committed;
        }

        /// <summary>
        /// A started transaction that was not committed is rolled back.
        /// </summary>
        public void Dispose()
        {
            if (status != TransactionStatus.Started) return;
            while (undo.Count > 0) undo.Pop().Invoke();
            document.OpenTransaction = null;
            status = TransactionStatus.RolledBack;
        }

        internal void Record(Action action) => undo.Push(action);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            this.document = document;
        }

        public FilteredElementCollector OfClass(Type type) => Where(X => type.IsInstanceOfType(X));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(X => X.Category != null && X.Category.Id.IntegerValue == (int)category);
        public FilteredElementCollector WhereElementIsElementType() => Where(X => X is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(X => !(X is ElementType));

        /// <summary>
        /// A collector with no filter yields every element of the document here, while Revit throws
        /// when a collector without any filter is enumerated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => document.Elements.Where(X => filters.All(F => F(X))).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> filter)
        {
            filters.Add(filter);
            return this;
        }
    }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }

        /// <summary>
        /// In feet.
        /// </summary>
        public double Width { get; }
        public MaterialFunctionAssignment Function { get; }
        public ElementId MaterialId { get; }
    }

    public class CompoundStructure
    {
        private List<CompoundStructureLayer> layers;
        private readonly Dictionary<ShellLayerType, int> shells = new Dictionary<ShellLayerType, int> { { ShellLayerType.Exterior, 0 }, { ShellLayerType.Interior, 0 } };

        private CompoundStructure(IEnumerable<CompoundStructureLayer> layers)
        {
            this.layers = layers.ToList();
        }

        /// <summary>
        /// Needs at least one layer, each with a positive width.
        /// </summary>
        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers)
        {
            if (layers.Count == 0 || layers.Any(X => X.Width <= 0))
                throw new ArgumentException("A compound structure needs layers of positive width.");
            return new CompoundStructure(layers);
        }

        public EndCapCondition EndCap { get; set; }
        public int LayerCount => layers.Count;

        public IList<CompoundStructureLayer> GetLayers() => layers.ToList();

        public int GetNumberOfShellLayers(ShellLayerType shellLayerType) => shells[shellLayerType];

        /// <summary>
        /// The two shells together cannot hold more than the layers there are.
        /// </summary>
        public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int count)
        {
            var other = shells[shellLayerType == ShellLayerType.Exterior ? ShellLayerType.Interior : ShellLayerType.Exterior];
            if (count < 0 || count + other > layers.Count)
                throw new ArgumentException("Too many shell layers.");
            shells[shellLayerType] = count;
        }

        internal CompoundStructure Copy()
        {
            var copy = new CompoundStructure(layers) { EndCap = EndCap };
            foreach (var pair in shells) copy.shells[pair.Key] = pair.Value;
            return copy;
        }
    }
}
