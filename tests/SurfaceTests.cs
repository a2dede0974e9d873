/*
 * Tests QuerySurface, which reads LandXML surfaces into meshes, and ExportSurface, which writes
 * meshes to LandXML, including round trips through both. MeshOf builds triangle or quad meshes.
 * Tin gives two triangles and Grid one quad, and both serve as export input and as the expected
 * read-back values. ExportSurface takes run, overwrite, folder, file name, surface name and meshes
 * on inputs 0 to 5. Each export test writes into a new temporary folder, so an empty folder shows
 * that nothing was written.
 */
using System.Xml.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Roadrunner.Components.Surface;

namespace Roadrunner.Tests;

public class SurfaceTests
{
    /// <summary>
    /// The LandXML 1.2 namespace, which every element lookup in the exported files needs.
    /// </summary>
    private static readonly XNamespace Ns = "http://www.landxml.org/schema/LandXML-1.2";

    private static Mesh MeshOf(Point3d[] vertices, params int[][] faces)
    {
        var mesh = new Mesh();
        foreach (var v in vertices) mesh.Vertices.Add(v);
        foreach (var f in faces)
        {
            // Three indices give a triangle. Any other array is read as a quad from its first four
            // entries.
            if (f.Length == 3) mesh.Faces.AddFace(f[0], f[1], f[2]);
            else mesh.Faces.AddFace(f[0], f[1], f[2], f[3]);
        }
        return mesh;
    }

    private static readonly Point3d[] TinPoints = { new(0, 0, 1), new(10, 0, 2), new(10, 10, 3), new(0, 10, 4) };
    private static readonly Point3d[] GridPoints = { new(0, 0, 0), new(5, 0, 1), new(5, 5, 2), new(0, 5, 3) };

    private static Mesh Tin() => MeshOf(TinPoints, new[] { 0, 1, 2 }, new[] { 0, 2, 3 });
    private static Mesh Grid() => MeshOf(GridPoints, new[] { 0, 1, 2, 3 });

    private static string TempDir()
    {
        // A new GUID in the name gives every call its own empty folder.
        string dir = Path.Combine(Path.GetTempPath(), "srf_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    private static Mesh MeshAt(GH_Component c, int i) => ((GH_Mesh)c.Out(1)[i]).Value;

    [Fact]
    public void QuerySurfaceReadsSampleGroundWithEastingAsX()
    {
        Host.NewDocument();
        var query = new QuerySurface().Set(0, Host.Data("sample.xml")).Solve();

        Assert.Equal("Ground", Assert.Single(query.Out(0)).ToString());
        Assert.Equal("{0;0}", query.Params.Output[0].VolatileData.Paths.Single().ToString());
        Mesh mesh = MeshAt(query, 0);
        // Easting becomes X and northing Y, so (100, 0, 49) lies 100 east of the origin.
        Assert.Equal(new Point3d[] { new(0, 0, 48), new(100, 0, 49), new(100, 100, 51), new(0, 100, 50), new(50, 50, 49.5) }, mesh.Vertices.ToArray());
        Assert.Equal(4, mesh.Faces.TriangleCount);
        // Face indices point into the vertex list from zero.
        Assert.Equal(new[] { 1, 2, 4 }, new[] { mesh.Faces[1].A, mesh.Faces[1].B, mesh.Faces[1].C });
        Assert.Equal("meter", Assert.Single(query.Out(2)).ToString());
        Assert.Empty(query.Messages(GH_RuntimeMessageLevel.Warning));
        Assert.Empty(query.Messages(GH_RuntimeMessageLevel.Error));
    }

    [Fact]
    public void QuerySurfaceReadsGridFacesSkipsUnknownIdsAndNullsSurfaceWithoutDefinition()
    {
        Host.NewDocument();
        var query = new QuerySurface().Set(0, Host.Data("srf_grid.xml")).Solve();

        // Surface 'NoDef' keeps its slot with a null name and a null mesh.
        Assert.Equal(new[] { "Grid", null }, query.Out(0).Select(o => o?.ToString()));
        Assert.Null(query.Out(1)[1]);
        Mesh mesh = MeshAt(query, 0);
        Assert.Equal(new Point3d[] { new(0, 0, 10), new(10, 0, 11), new(20, 0, 12), new(0, 5, 13), new(10, 5, 14), new(20, 5, 15) }, mesh.Vertices.ToArray());
        // Each grid face is a quad spanning the two rows of three points.
        Assert.Equal(new[] { new MeshFace(0, 1, 4, 3), new MeshFace(1, 2, 5, 4) }, mesh.Faces.ToArray());
        var warnings = query.Messages(GH_RuntimeMessageLevel.Warning);
        Assert.Equal(2, warnings.Count);
        Assert.Contains(warnings, w => w.Contains("'3 6 9'") && w.Contains("skipped"));
        Assert.Contains(warnings, w => w.Contains("Couldn't find <Definition> for Surface: 'NoDef'"));
    }

    [Fact]
    public void QuerySurfaceFlagsFileUnitsDifferingFromDocumentOnce()
    {
        Host.NewDocument().ModelUnitSystem = UnitSystem.Feet;
        // The same metric file twice under a feet document gives a single error, yet both meshes
        // are still output.
        var query = new QuerySurface().Set(0, Host.Data("sample.xml"), Host.Data("sample.xml")).Solve();

        string error = Assert.Single(query.Messages(GH_RuntimeMessageLevel.Error));
        Assert.Contains("different unit format (e.g., 'meter') from the Rhino document ('foot')", error);
        Assert.Equal(2, query.Out(1).Count);
    }

    [Fact]
    public void ExportWritesTinAndGridSurfacesThatReadBack()
    {
        Host.NewDocument();
        string dir = TempDir();
        // With two meshes each name gets a _001 or _002 suffix. A triangle mesh is written as TIN
        // and a quad mesh as grid.
        var export = new ExportSurface().Set(0, true).Set(2, dir).Set(3, "terrain").Set(4, "Srf").Set(5, Tin(), Grid()).Solve();

        string path = Path.Combine(dir, "terrain.xml");
        Assert.Equal(path, Assert.Single(export.Out(0)).ToString());
        XElement root = XElement.Load(path);
        Assert.Equal("meter", (string)root.Element(Ns + "Units").Element(Ns + "Metric").Attribute("linearUnit"));
        var surfaces = root.Element(Ns + "Surfaces").Elements(Ns + "Surface").ToList();
        Assert.Equal(new[] { "Srf_001", "Srf_002" }, surfaces.Select(s => (string)s.Attribute("name")));
        Assert.Equal(new[] { "TIN", "grid" }, surfaces.Select(s => (string)s.Element(Ns + "Definition").Attribute("surfType")));

        // Wiring the export's path output into QuerySurface reads the written file back.
        var query = new QuerySurface().Wire(0, export, 0).Solve();
        Assert.Equal(new[] { "Srf_001", "Srf_002" }, query.Out(0).Select(o => o.ToString()));
        Assert.Equal(TinPoints, MeshAt(query, 0).Vertices.ToArray());
        Assert.Equal(new[] { new MeshFace(0, 1, 2), new MeshFace(0, 2, 3) }, MeshAt(query, 0).Faces.ToArray());
        Assert.Equal(GridPoints, MeshAt(query, 1).Vertices.ToArray());
        Assert.Equal(new MeshFace(0, 1, 2, 3), Assert.Single(MeshAt(query, 1).Faces));
        Assert.Empty(query.Messages(GH_RuntimeMessageLevel.Error));
    }

    [Fact]
    public void ExportUnderCommaDecimalCultureWritesLandXmlNumbersThatReadBack()
    {
        Host.NewDocument();
        string dir = TempDir();
        Point3d[] points = { new(0.5, 0.25, 1.75), new(10.5, 0.25, 2), new(10.5, 10.25, 3.5) };
        Host.UnderCommaDecimalCulture(() =>
        {
            var export = new ExportSurface().Set(0, true).Set(2, dir).Set(3, "terrain").Set(4, "Srf").Set(5, MeshOf(points, new[] { 0, 1, 2 })).Solve();

            // Points are written northing first, so (0.5, 0.25, 1.75) becomes '0.25 0.5 1.75',
            // with point decimals despite the culture.
            Assert.Equal("0.25 0.5 1.75", XElement.Load(Path.Combine(dir, "terrain.xml")).Descendants(Ns + "P").First().Value);
            // Reading back restores the easting-first order, and every vertex compares equal.
            Assert.Equal(points, MeshAt(new QuerySurface().Wire(0, export, 0).Solve(), 0).Vertices.ToArray());
        });
    }

    [Fact]
    public void ExportTakesImperialUnitsFromFeetDocumentAndKeepsSingleMeshName()
    {
        Host.NewDocument().ModelUnitSystem = UnitSystem.Feet;
        string dir = TempDir();
        new ExportSurface().Set(0, true).Set(2, dir).Set(3, "ft").Set(4, "Srf").Set(5, Tin()).Solve();

        XElement root = XElement.Load(Path.Combine(dir, "ft.xml"));
        // A feet document yields an <Imperial> block in foot and squareFoot.
        XElement units = root.Element(Ns + "Units").Element(Ns + "Imperial");
        Assert.Equal("foot", (string)units.Attribute("linearUnit"));
        Assert.Equal("squareFoot", (string)units.Attribute("areaUnit"));
        // With a single mesh the surface name gets no numeric suffix.
        Assert.Equal("Srf", (string)root.Element(Ns + "Surfaces").Element(Ns + "Surface").Attribute("name"));
    }

    [Theory]
    [InlineData("run", GH_RuntimeMessageLevel.Remark, "Run is set to false")]
    [InlineData("folder", GH_RuntimeMessageLevel.Warning, "Folder Path is invalid")]
    [InlineData("name", GH_RuntimeMessageLevel.Warning, "File Name cannot be empty")]
    [InlineData("null", GH_RuntimeMessageLevel.Error, "contains null items")]
    [InlineData("mixed", GH_RuntimeMessageLevel.Warning, "Failed to write LandXML file: Each input mesh should have either Triangular OR Quad faces")]
    [InlineData("units", GH_RuntimeMessageLevel.Warning, "Failed to write LandXML file: Rhino units should be one of")]
    public void ExportReportsEachRejectedInputAndWritesNothing(string fault, GH_RuntimeMessageLevel level, string phrase)
    {
        Host.NewDocument();
        // A document with no unit system is refused when writing.
        if (fault == "units") RhinoDoc.ActiveDoc.ModelUnitSystem = UnitSystem.None;
        string dir = TempDir();
        // One triangle and one quad face mix face types, which the writer rejects.
        Mesh mixed = MeshOf(TinPoints, new[] { 0, 1, 2 }, new[] { 0, 1, 2, 3 });
        // Only the null and mixed cases change the mesh input; every other case exports Tin.
        object[] meshes = fault == "null" ? new object[] { Tin(), null } : fault == "mixed" ? new object[] { mixed } : new object[] { Tin() };
        var export = new ExportSurface()
            .Set(0, fault != "run")
            .Set(2, fault == "folder" ? Path.Combine(dir, "missing") : dir)
            .Set(3, fault == "name" ? " " : "terrain")
            .Set(4, "Srf")
            .Set(5, meshes)
            .Solve();

        // Whatever the fault, no path is output and the folder stays empty.
        Assert.Contains(export.Messages(level), m => m.Contains(phrase));
        Assert.Empty(export.Out(0));
        Assert.Empty(Directory.GetFileSystemEntries(dir));
    }

    [Fact]
    public void ExportKeepsExistingFileUnlessOverwriteIsSet()
    {
        Host.NewDocument();
        string dir = TempDir();
        string path = Path.Combine(dir, "terrain.xml");
        File.WriteAllText(path, "old");
        var export = new ExportSurface().Set(0, true).Set(2, dir).Set(3, "terrain").Set(4, "Srf").Set(5, Tin()).Solve();

        // An existing file is left untouched, but its path is still output.
        Assert.Contains(export.Messages(GH_RuntimeMessageLevel.Warning), m => m.Contains("File already exists and Overwrite is false"));
        Assert.Equal(path, Assert.Single(export.Out(0)).ToString());
        Assert.Equal("old", File.ReadAllText(path));

        // Setting input 1 to true allows the overwrite, and the new file holds surface 'Srf'.
        export.Set(1, true).Solve();
        Assert.Equal("Srf", (string)XElement.Load(path).Element(Ns + "Surfaces").Element(Ns + "Surface").Attribute("name"));
    }
}
