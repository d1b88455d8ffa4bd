/*
 * Tests getpointlist against a drawing file written from Drawing; in the stub database each line
 * is one entity, numbered from 1. The constructor writes the file, opens it as the active document
 * and sends console output into output, so prompts and error messages can be checked. Points turns
 * a result back into "x,y,z" strings, so the expected values are just the words of the drawing
 * line after the type name.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using iutility;
using Xunit;

public class PlistTests
{
    /// <summary>
    /// The stub database appends vertex objects after the eight entity lines, so the Polyline2d
    /// vertices become objects 9 to 11 and the Polyline3d ones 12 to 14.
    /// </summary>
    private static readonly string[] Drawing =
    {
        "Polyline 0,0,0 10,0,0 10,5,0",
        "Polyline2d 0,0,1 5,5,1 10,0,1",
        "Polyline3d 0,0,0 5,5,2 10,0,4",
        "Line 1,2,3 4,5,6",
        "Face 0,0,0 3,0,0 0,4,0",
        "Face 0,0,0 2,0,0 2,2,1 0,2,1",
        "Spline 0,0,0 1,2,0 3,2,0 4,0,0",
        "Circle 5,5,0"
    };

    private readonly StringWriter output = new StringWriter();

    public PlistTests()
    {
        string file = Path.Combine(Path.GetTempPath(), "plist-test.txt");
        File.WriteAllLines(file, Drawing);
        Application.DocumentManager.Open(file);
        Console.SetOut(output);
    }

    private static string[] Points(ResultBuffer result)
    {
        TypedValue[] values = result.AsArray();
        Assert.Equal((int)LispDataType.ListBegin, values.First().TypeCode);
        Assert.Equal((int)LispDataType.ListEnd, values.Last().TypeCode);
        // Drops the list markers; every value between them must be a point, or the cast throws.
        // Invariant formatting with no fixed decimals turns 10 into "10", matching the file's
        // "10,0,0".
        return values.Skip(1).Take(values.Length - 2)
            .Select(value => (Point3d)value.Value).Select(p => FormattableString.Invariant($"{p.X},{p.Y},{p.Z}")).ToArray();
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(7)]
    public void ReturnsThePointsOfEachEntityType(int entity)
    {
        ResultBuffer result = DLLWraper.getpointlist(new ResultBuffer(new TypedValue((int)LispDataType.ObjectId, new ObjectId(entity))));

        // Entity 4 must give "1,2,3" and "4,5,6"; entities 5 and 6 cover faces with three and four
        // corners.
        Assert.Equal(Drawing[entity - 1].Split(' ').Skip(1), Points(result));
    }

    [Fact]
    public void ReturnsNilForAnEntityItDoesNotHandle()
    {
        Assert.Empty(DLLWraper.getpointlist(new ResultBuffer(new TypedValue((int)LispDataType.ObjectId, new ObjectId(8)))).AsArray());
    }

    [Fact]
    public void AsksForAnEntityWithoutArgument()
    {
        // The stub editor reads the picked entity from standard input: "2" picks the Polyline2d,
        // and the empty input afterwards cancels, giving an empty buffer.
        Console.SetIn(new StringReader("2\n"));

        Assert.Equal(Drawing[1].Split(' ').Skip(1), Points(DLLWraper.getpointlist(null)));
        Assert.Contains("Select a polyline", output.ToString());

        Console.SetIn(new StringReader(""));
        Assert.Empty(DLLWraper.getpointlist(null).AsArray());
    }

    [Fact]
    public void ReportsAnArgumentThatIsNoEntity()
    {
        // A Text argument in place of an ObjectId gives null and writes an error message.
        Assert.Null(DLLWraper.getpointlist(new ResultBuffer(new TypedValue((int)LispDataType.Text, "abc"))));
        Assert.Contains("Error: ", output.ToString());
    }
}
