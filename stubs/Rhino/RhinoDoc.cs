// Stand-in for RhinoCommon outside Rhino: the active document (units, tolerance, object table),
// object attributes and unit arithmetic.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>
    /// Only some of RhinoCommon's unit systems are here, with the same numeric values.
    /// </summary>
    public enum UnitSystem { None = 0, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Inches = 8, Feet = 9, Miles = 10 }

    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385e-8;

        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);

        /// <summary>The factor that converts a length in one unit system to another.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => Meters(from) / Meters(to);

        private static double Meters(UnitSystem u) => u switch
        {
            UnitSystem.Millimeters => 0.001,
            UnitSystem.Centimeters => 0.01,
            UnitSystem.Kilometers => 1000,
            UnitSystem.Inches => 0.0254,
            UnitSystem.Feet => 0.3048,
            UnitSystem.Miles => 1609.344,
            _ => 1,
        };
    }

    /// <summary>One document exists from the start, in meters with a 0.001 absolute tolerance.</summary>
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public ObjectTable Objects { get; } = new ObjectTable();

        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes();

        /// <summary>The model unit name, e.g. "meter", "meters", "Meter" or "m". There are no page units here.</summary>
        public string GetUnitSystemName(bool modelUnits, bool capitalize, bool singular, bool abbreviate)
        {
            var (one, many, abbreviation) = ModelUnitSystem switch
            {
                UnitSystem.Millimeters => ("millimeter", "millimeters", "mm"),
                UnitSystem.Centimeters => ("centimeter", "centimeters", "cm"),
                UnitSystem.Meters => ("meter", "meters", "m"),
                UnitSystem.Kilometers => ("kilometer", "kilometers", "km"),
                UnitSystem.Inches => ("inch", "inches", "in"),
                UnitSystem.Feet => ("foot", "feet", "ft"),
                UnitSystem.Miles => ("mile", "miles", "mi"),
                _ => ("none", "none", ""),
            };
            string name = abbreviate ? abbreviation : singular ? one : many;
            return capitalize && name.Length > 0 ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
        }
    }
}

namespace Rhino.DocObjects
{
    public class ObjectAttributes
    {
        public string Name { get; set; }
        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        public int Count => objects.Count;

        public Guid AddCurve(Curve curve) => AddCurve(curve, null);

        /// <summary>Stores a copy of the curve with a copy of the attributes; Guid.Empty if the curve is null or invalid.</summary>
        public Guid AddCurve(Curve curve, ObjectAttributes attributes)
        {
            if (curve == null || !curve.IsValid) return Guid.Empty;
            var obj = new RhinoObject(curve.DuplicateCurve(), attributes?.Duplicate() ?? new ObjectAttributes());
            objects.Add(obj);
            return obj.Id;
        }

        public RhinoObject FindId(Guid id) => objects.Find(o => o.Id == id);

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
