// Does AutoCAD's part for the plug-in: finds its LISP function by name, passes the arguments, prints the result.
// Host.exe [--drawing FILE] FUNCTION [ARG...]; an argument x,y,z is a point, an integer an integer,
// @N entity N of the open drawing, anything else text.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

/// <summary>
/// Needs at least one argument; with none, args[0] throws before anything else runs. Each run calls
/// one LISP function once and prints its result on one line.
/// </summary>
static class Host
{
    [STAThread]
    static void Main(string[] args)
    {
        // first is the index of the function name in args: 0 normally, 2 when --drawing and its
        // file take the first two slots.
        int first = 0;
        if (args[0] == "--drawing")
        {
            Application.DocumentManager.Open(args[1]);
            first = 2;
        }
        // Looks through the public methods of every type in the iutility assembly. Single throws
        // when no method, or more than one, carries that GlobalName; methods without the attribute
        // give null and never match. Example: "--drawing d.txt getpointlist @3" opens d.txt and
        // calls getpointlist with one ObjectId.
        MethodInfo function = Assembly.Load("iutility").GetTypes().SelectMany(type => type.GetMethods())
            .Single(method => method.GetCustomAttribute<LispFunctionAttribute>()?.GlobalName == args[first]);
        TypedValue[] arguments = args.Skip(first + 1).Select(Argument).ToArray();
        // AutoCAD passes no buffer at all when the function gets no arguments.
        ResultBuffer buffer = arguments.Length == 0 ? null : new ResultBuffer(arguments);
        // An instance method needs a parameterless constructor on its declaring type; a static one
        // is invoked with a null target.
        object plugin = function.IsStatic ? null : Activator.CreateInstance(function.DeclaringType);
        Console.WriteLine(Lisp((ResultBuffer)function.Invoke(plugin, new object[] { buffer })));
    }

    static TypedValue Argument(string text)
    {
        if (text.StartsWith("@"))
        {
            return new TypedValue((int)LispDataType.ObjectId, new ObjectId(int.Parse(text.Substring(1))));
        }
        if (int.TryParse(text, out int number))
        {
            return new TypedValue((int)LispDataType.Int32, number);
        }
        string[] xyz = text.Split(',');
        // Every part is checked with the invariant culture first, so Point3d.Parse only sees text
        // it can read.
        if (xyz.Length == 3 && xyz.All(part => double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
        {
            return new TypedValue((int)LispDataType.Point3d, Point3d.Parse(text));
        }
        return new TypedValue((int)LispDataType.Text, text);
    }

    /// <summary>
    /// Null and empty buffers both print nil. A space goes before each value except right after "("
    /// and before ")". Trace for ListBegin, Text a, Int32 5, ListEnd: "(", then "\"a\"" with no
    /// space, then " 5", then ")", giving ("a" 5).
    /// </summary>
    static string Lisp(ResultBuffer result)
    {
        if (result == null || result.AsArray().Length == 0)
        {
            return "nil";
        }
        var text = new StringBuilder();
        bool separate = false;
        foreach (TypedValue value in result)
        {
            var type = (LispDataType)value.TypeCode;
            if (separate && type != LispDataType.ListEnd)
            {
                text.Append(' ');
            }
            text.Append(type == LispDataType.ListBegin ? "(" : type == LispDataType.ListEnd ? ")" : Atom(type, value.Value));
            separate = type != LispDataType.ListBegin;
        }
        return text.ToString();
    }

    static string Atom(LispDataType type, object value)
    {
        switch (type)
        {
            case LispDataType.Text:
                // Backslashes are doubled before quotes are escaped, so the backslash added before
                // a quote is not doubled again: a"b becomes "a\"b".
                return "\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            case LispDataType.Point3d:
                var point = (Point3d)value;
                return "(" + Real(point.X) + " " + Real(point.Y) + " " + Real(point.Z) + ")";
            default:
                return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    static string Real(double value)
    {
        // Always keeps at least one decimal, so a whole coordinate still reads as a real: 10 gives
        // 10.0, 2.5 gives 2.5; beyond eleven decimals the value is rounded.
        return value.ToString("0.0##########", CultureInfo.InvariantCulture);
    }
}
