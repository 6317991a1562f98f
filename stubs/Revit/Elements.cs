// Stand-in for the Revit API's document and elements (Autodesk.Revit.DB), the host program's,
// which can't be had here. It holds only the members that this project calls, plus the few
// constructors with which the host sets up what Revit would hold: a document, its linked or
// imported drawings and their geometry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        internal ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }

        public static ElementId InvalidElementId => new ElementId(-1);

        public static bool operator ==(ElementId a, ElementId b) => a?.IntegerValue == b?.IntegerValue;

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);

        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;

        public override int GetHashCode() => IntegerValue;
    }

    /// <summary>
    /// Holds its elements by id, from 1 on in the order they were made.
    /// </summary>
    public class Document
    {
        private readonly List<Element> elements = new List<Element>();

        internal ElementId Add(Element element)
        {
            elements.Add(element);
            return new ElementId(elements.Count);
        }

        internal IEnumerable<Element> Elements => elements;

        public Autodesk.Revit.Creation.Document Create { get; } = new Autodesk.Revit.Creation.Document();

        public Element GetElement(ElementId id) => id.IntegerValue >= 1 && id.IntegerValue <= elements.Count ? elements[id.IntegerValue - 1] : null;

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);
    }

    public class Element
    {
        /// <summary>
        /// An element made with a document is added to it.
        /// </summary>
        public Element(Document document = null)
        {
            // Revit's Element has no public constructor; here any element can be made, and one
            // made without a document gets InvalidElementId.
            Id = document?.Add(this) ?? ElementId.InvalidElementId;
        }

        public ElementId Id { get; }
        public string Name { get; set; }
        public Category Category { get; internal set; }

        /// <summary>
        /// Returns null here for every element that does not override it, a wall included, while
        /// Revit returns the geometry of any element that has some.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options options) => null;

        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference.GeometryObject;

        public virtual Parameter get_Parameter(BuiltInParameter parameterId) => null;

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;
    }

    public class ElementSet
    {
    }

    public class Category
    {
        internal Category(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// What the user picked: an element, and the piece of its geometry under the cursor.
    /// </summary>
    public class Reference
    {
        public Reference(Element element, GeometryObject geometryObject = null)
        {
            ElementId = element.Id;
            GeometryObject = geometryObject;
        }

        internal ElementId ElementId { get; }
        internal GeometryObject GeometryObject { get; }
    }

    public enum BuiltInParameter
    {
        IMPORT_UNIT
    }

    public class Parameter
    {
        private readonly int value;

        internal Parameter(int value)
        {
            this.value = value;
        }

        public int AsInteger() => value;
    }

    public class ModelPath
    {
        internal ModelPath(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    }

    public class ExternalFileReference
    {
        private readonly ModelPath path;

        internal ExternalFileReference(ModelPath path)
        {
            this.path = path;
        }

        public ModelPath GetAbsolutePath() => path;
    }

    /// <summary>
    /// The type of a linked drawing: its file, and its IMPORT_UNIT (2 for millimetres).
    /// </summary>
    public class CADLinkType : Element
    {
        private readonly string path;
        private readonly int importUnit;

        public CADLinkType(Document document, string path, int importUnit) : base(document)
        {
            this.path = path;
            this.importUnit = importUnit;
        }

        public ExternalFileReference GetExternalFileReference() => new ExternalFileReference(new ModelPath(path));

        public override Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.IMPORT_UNIT ? new Parameter(importUnit) : null;
    }

    /// <summary>
    /// A drawing placed in the document, linked or imported, with its geometry as Revit shows it.
    /// </summary>
    public class ImportInstance : Element
    {
        private readonly ElementId typeId;
        private readonly GeometryElement geometry;

        public ImportInstance(Document document, CADLinkType type, bool isLinked, GeometryElement geometry = null) : base(document)
        {
            typeId = type.Id;
            IsLinked = isLinked;
            this.geometry = geometry;
        }

        public bool IsLinked { get; }

        public override ElementId GetTypeId() => typeId;

        public override GeometryElement get_Geometry(Options options) => geometry;
    }

    /// <summary>
    /// For an import, one per drawing layer, named by the layer.
    /// </summary>
    public class GraphicsStyle : Element
    {
        public GraphicsStyle(Document document, string name) : base(document)
        {
            Name = name;
            GraphicsStyleCategory = new Category(name);
        }

        public Category GraphicsStyleCategory { get; }
    }

    public class Wall : Element
    {
        public Wall(Document document) : base(document)
        {
            Category = new Category("Walls");
        }
    }

    public class ElementClassFilter
    {
        public ElementClassFilter(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = document.Elements;
        }

        public FilteredElementCollector WherePasses(ElementClassFilter filter)
        {
            elements = elements.Where(filter.Type.IsInstanceOfType);
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => elements.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Transaction
    {
        public Transaction(Document document)
        {
        }

        /// <summary>
        /// Start and Commit do nothing in this stub, so changes land whether or not a transaction
        /// is open; Revit refuses changes to a document outside a started transaction and keeps
        /// them only on Commit.
        /// </summary>
        public void Start(string transactionName)
        {
        }

        public void Commit()
        {
        }
    }

    public class SketchPlane : Element
    {
        private SketchPlane(Document document) : base(document)
        {
        }

        /// <summary>
        /// The plane is ignored here, so the sketch plane holds no geometry; Revit's lies in the
        /// given plane.
        /// </summary>
        public static SketchPlane Create(Document document, Plane plane) => new SketchPlane(document);
    }

    public class CurveArray
    {
        private readonly List<Curve> curves = new List<Curve>();

        public int Size => curves.Count;

        public void Clear() => curves.Clear();
    }

    public class ModelCurveArray
    {
    }

    public enum ViewFamily
    {
        FloorPlan,
        StructuralPlan
    }

    public class ViewFamilyType : Element
    {
        public ViewFamily ViewFamily { get; }
    }

    public class ViewPlan : Element
    {
        private ViewPlan(Document document) : base(document)
        {
        }

        /// <summary>
        /// The view family type and level are ignored here; in Revit the new plan view has that
        /// type and shows that level.
        /// </summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId) => new ViewPlan(document);
    }

    public class Level : Element
    {
    }

    public class Grid : Element
    {
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural
    }
}

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        /// <summary>
        /// Both arguments are ignored and an empty array comes back, so no model curves are added,
        /// whereas Revit adds one per curve in the array.
        /// </summary>
        public Autodesk.Revit.DB.ModelCurveArray NewModelCurveArray(Autodesk.Revit.DB.CurveArray geometryCurveArray, Autodesk.Revit.DB.SketchPlane sketchPlane) =>
            new Autodesk.Revit.DB.ModelCurveArray();
    }
}
