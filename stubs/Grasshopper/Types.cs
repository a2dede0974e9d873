// Stand-in for Grasshopper's goo types outside Rhino: the wrappers that carry values between
// parameters, with the conversions the plug-in relies on.
using System;
using System.Globalization;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Conversions here cover only the cases the code below names. In Grasshopper a number becomes
    /// a boolean (zero is false, any other value is true), and a boolean becomes the number 1 or 0.
    /// </summary>
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastTo<Q>(ref Q target);
        bool CastFrom(object source);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }

        protected GH_Goo(T internal_data)
        {
            Value = internal_data;
        }

        public virtual T Value { get; set; }

        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();

        public override string ToString() => Value?.ToString() ?? "Null " + TypeName;

        /// <summary>Hands out the value itself when it is of the asked type.</summary>
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (Value is Q value)
            {
                target = value;
                return true;
            }
            return false;
        }

        /// <summary>Takes a value of the wrapped type, or another goo that casts to it.</summary>
        public virtual bool CastFrom(object source)
        {
            T value = default;
            if (source is T direct) value = direct;
            else if (!(source is IGH_Goo goo && goo.CastTo(ref value))) return false;
            Value = value;
            return true;
        }

        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string text) : base(text) { }

        public override bool IsValid => Value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A piece of text";
        public override IGH_Goo Duplicate() => new GH_String(Value);
        public override string ToString() => Value ?? string.Empty;

        /// <summary>Any value becomes its text, numbers in the invariant culture.</summary>
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo is GH_Number n ? n.Value : (object)goo.ToString();
            if (source == null) return false;
            Value = source is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : source.ToString();
            return true;
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double number) : base(number) { }

        public override bool IsValid => !double.IsNaN(Value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// A GH_Boolean is refused here, because its value is not a double; Grasshopper turns true
        /// and false into 1 and 0.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is GH_String s) source = s.Value;
            switch (source)
            {
                case int i: Value = i; return true;
                case string text when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed):
                    Value = parsed;
                    return true;
                default: return base.CastFrom(source);
            }
        }
    }

    /// <summary>
    /// There is no CastFrom override, so only another boolean is taken. Grasshopper also turns
    /// numbers into booleans.
    /// </summary>
    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }

        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A true or false value";
        public override IGH_Goo Duplicate() => new GH_Boolean(Value);
    }

    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval() { }
        public GH_Interval(Interval interval) : base(interval) { }

        public override bool IsValid => Value.IsValid;
        public override string TypeName => "Domain";
        public override string TypeDescription => "A numeric interval";
        public override IGH_Goo Duplicate() => new GH_Interval(Value);
        public override string ToString() => $"{Value.T0.ToString(CultureInfo.InvariantCulture)} To {Value.T1.ToString(CultureInfo.InvariantCulture)}";
    }

    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point() { }
        public GH_Point(Point3d point) : base(point) { }

        public override bool IsValid => Value.IsValid;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override IGH_Goo Duplicate() => new GH_Point(Value);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{{{0:0.###}, {1:0.###}, {2:0.###}}}", Value.X, Value.Y, Value.Z);
    }

    public class GH_Curve : GH_Goo<Curve>
    {
        public GH_Curve() { }
        public GH_Curve(Curve curve) : base(curve) { }

        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Curve";
        public override string TypeDescription => "A curve";
        public override IGH_Goo Duplicate() => new GH_Curve(Value?.DuplicateCurve());
        public override string ToString() => Value == null ? "Null Curve" : $"{Value.GetType().Name} (length {Value.GetLength().ToString("0.###", CultureInfo.InvariantCulture)})";

        /// <summary>Keeps a copy of the curve in the chunk.</summary>
        public override bool Write(GH_IWriter writer)
        {
            if (Value == null) return false;
            ((GH_IO.Serialization.GH_LooseChunk)writer).SetObject("Curve", Value.DuplicateCurve());
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            var chunk = (GH_IO.Serialization.GH_LooseChunk)reader;
            Value = chunk.ItemExists("Curve") ? ((Curve)chunk.GetObject("Curve")).DuplicateCurve() : null;
            return Value != null;
        }
    }

    public class GH_Mesh : GH_Goo<Mesh>
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh mesh) : base(mesh) { }

        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Mesh";
        public override string TypeDescription => "A polygon mesh";
        public override IGH_Goo Duplicate() => new GH_Mesh(Value?.DuplicateMesh());
        public override string ToString() => Value == null ? "Null Mesh" : $"Mesh (V:{Value.Vertices.Count} F:{Value.Faces.Count})";
    }

    /// <summary>Wraps a raw value in the goo Grasshopper uses for its type.</summary>
    public static class GH_Convert
    {
        /// <summary>
        /// Any other type gives null in this stub, whereas Grasshopper wraps an unknown object in a
        /// GH_ObjectWrapper.
        /// </summary>
        public static IGH_Goo ToGoo(object data) => data switch
        {
            null => null,
            IGH_Goo goo => goo,
            string text => new GH_String(text),
            double number => new GH_Number(number),
            int number => new GH_Number(number),
            bool value => new GH_Boolean(value),
            Interval interval => new GH_Interval(interval),
            Point3d point => new GH_Point(point),
            Curve curve => new GH_Curve(curve),
            Mesh mesh => new GH_Mesh(mesh),
            _ => null,
        };
    }
}
