// A stand-in for AutoCAD's managed API (Runtime): only what the plug-in and its host call.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public enum LispDataType
    {
        Text,
        ListBegin,
        ListEnd,
        Point3d,
        Int32,
        ObjectId
    }
}
