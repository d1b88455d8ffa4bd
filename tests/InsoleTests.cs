/*
 * Checks that dimgole, given an image path and a point, writes a padded JPEG and a paste script to
 * a folder under common application data, puts an image on the clipboard and returns that folder.
 * Parallel tests are turned off for the whole assembly because these tests change process-wide
 * state: the current culture, the console and the active document.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using iutility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class InsoleTests
{
    [Fact]
    public void PadsTheImageAndWritesThePasteScript()
    {
        string image = Path.Combine(Path.GetTempPath(), "insole-test.png");
        using (var bitmap = new Bitmap(200, 100))
        {
            bitmap.Save(image);
        }

        // A locale with a decimal comma must not change the script's points.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        ResultBuffer result = new DLLWraper().dimgole(new ResultBuffer(
            new TypedValue((int)LispDataType.Text, image),
            new TypedValue((int)LispDataType.Point3d, new Point3d(12.5, 3, 0))));
        CultureInfo.CurrentCulture = culture;

        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CADPower\\InsOLE");
        Assert.Equal(folder, result.AsArray()[0].Value);
        // Expected script: the paste command, the given point and a second point 100 further in x
        // and y (12.50 + 100 = 112.50, 3.00 + 100 = 103.00), then a move of the pasted object to
        // the given point.
        Assert.Equal(new[]
        {
            "PASTECLIP",
            "12.50,3.00",
            "112.50,103.00",
            "(command \"._move\" (entlast) \"\" (cdr (assoc 10 (entget (entlast)))) \"12.50,3.00\")"
        }, File.ReadAllLines(folder + "\\InsOLE.scr"));
        using (var padded = new Bitmap(folder + "\\img.jpg"))
        {
            // The 200 by 100 image must come back five pixels larger each way.
            Assert.Equal(new Size(205, 105), padded.Size);
        }
        Assert.True(Clipboard.ContainsImage());
    }
}
