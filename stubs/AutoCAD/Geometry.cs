// A stand-in for AutoCAD's managed API (Geometry): only what the plug-in and its host call.
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>Reads "x,y,z", the form of a point in a drawing file and on the host's command line.</summary>
        public static Point3d Parse(string text)
        {
            string[] xyz = text.Split(',');
            return new Point3d(double.Parse(xyz[0], CultureInfo.InvariantCulture),
                double.Parse(xyz[1], CultureInfo.InvariantCulture),
                double.Parse(xyz[2], CultureInfo.InvariantCulture));
        }
    }
}
