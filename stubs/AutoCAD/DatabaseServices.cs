// A stand-in for AutoCAD's managed API (DatabaseServices). A drawing is a text file, one entity a line:
// its type name, then its points as x,y,z separated by spaces. The entity on line N is entity number N.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value = null)
        {
            TypeCode = typeCode;
            Value = value;
        }

        public int TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

        public ResultBuffer(params TypedValue[] values)
        {
            this.values.AddRange(values);
        }

        public void Add(TypedValue value)
        {
            values.Add(value);
        }

        public TypedValue[] AsArray()
        {
            return values.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }

    /// <summary>The number of an object in its drawing; entities come first, by line.</summary>
    public struct ObjectId
    {
        public static readonly ObjectId Null = new ObjectId(0);

        public ObjectId(int number)
        {
            Number = number;
        }

        internal int Number { get; }
    }

    public enum OpenMode
    {
        ForRead
    }

    public class Database
    {
        private readonly List<DBObject> objects = new List<DBObject>();

        internal Database(string fileName)
        {
            TransactionManager = new TransactionManager(this);
            if (fileName == null)
            {
                return;
            }
            string[] lines = File.ReadAllLines(fileName);
            objects.AddRange(new DBObject[lines.Length]);
            for (int i = 0; i < lines.Length; i++)
            {
                objects[i] = ReadEntity(lines[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        public TransactionManager TransactionManager { get; }

        internal DBObject this[ObjectId id] => objects[id.Number - 1];

        private DBObject ReadEntity(string[] words)
        {
            Point3d[] points = words.Skip(1).Select(Point3d.Parse).ToArray();
            switch (words[0])
            {
                case "Polyline": return new Polyline(points);
                case "Polyline2d": return new Polyline2d(points.Select(p => Append(new Vertex2d(p))).ToList());
                case "Polyline3d": return new Polyline3d(points.Select(p => Append(new PolylineVertex3d(p))).ToList());
                case "Line": return new Line(points[0], points[1]);
                case "Face": return new Face(points);
                case "Spline": return new Spline(points);
                case "Circle": return new Circle();
                default: throw new InvalidDataException("Unknown entity type " + words[0]);
            }
        }

        private ObjectId Append(DBObject vertex)
        {
            objects.Add(vertex);
            return new ObjectId(objects.Count);
        }
    }

    public class TransactionManager
    {
        private readonly Database database;

        internal TransactionManager(Database database)
        {
            this.database = database;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(database);
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Database database;

        internal Transaction(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// The mode is ignored in this stub and the stored object is returned as is, whereas
        /// AutoCAD opens the object for reading or writing as the mode says.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return database[id];
        }

        /// <summary>
        /// Does nothing in this stub; AutoCAD's Commit makes the transaction's changes permanent.
        /// </summary>
        public void Commit()
        {
        }

        /// <summary>
        /// Does nothing in this stub, whereas disposing an AutoCAD transaction that was not
        /// committed aborts it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DBObject
    {
    }

    public class Polyline : DBObject
    {
        private readonly Point3d[] vertices;

        internal Polyline(Point3d[] vertices)
        {
            this.vertices = vertices;
        }

        public int NumberOfVertices => vertices.Length;

        public Point3d GetPoint3dAt(int index) => vertices[index];
    }

    /// <summary>An old-style polyline: enumerating it yields the ObjectIds of its vertex objects.</summary>
    public abstract class VertexPolyline : DBObject, IEnumerable
    {
        private readonly List<ObjectId> vertices;

        internal VertexPolyline(List<ObjectId> vertices)
        {
            this.vertices = vertices;
        }

        public IEnumerator GetEnumerator() => vertices.GetEnumerator();
    }

    public class Polyline2d : VertexPolyline
    {
        internal Polyline2d(List<ObjectId> vertices) : base(vertices)
        {
        }
    }

    public class Polyline3d : VertexPolyline
    {
        internal Polyline3d(List<ObjectId> vertices) : base(vertices)
        {
        }
    }

    public abstract class Vertex : DBObject
    {
        internal Vertex(Point3d position)
        {
            Position = position;
        }

        public Point3d Position { get; }
    }

    public class Vertex2d : Vertex
    {
        internal Vertex2d(Point3d position) : base(position)
        {
        }
    }

    public class PolylineVertex3d : Vertex
    {
        internal PolylineVertex3d(Point3d position) : base(position)
        {
        }
    }

    public class Line : DBObject
    {
        internal Line(Point3d startPoint, Point3d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }

    /// <summary>A face of three or four corners; asking for a corner it lacks throws.</summary>
    public class Face : DBObject
    {
        private readonly Point3d[] corners;

        internal Face(Point3d[] corners)
        {
            this.corners = corners;
        }

        public Point3d GetVertexAt(int index) => corners[index];
    }

    public class Spline : DBObject
    {
        private readonly Point3d[] controlPoints;

        internal Spline(Point3d[] controlPoints)
        {
            this.controlPoints = controlPoints;
        }

        public int NumControlPoints => controlPoints.Length;

        public Point3d GetControlPointAt(int index) => controlPoints[index];
    }

    /// <summary>
    /// Has no members in this stub, unlike AutoCAD's Circle with its Center and Radius; the drawing
    /// reader also drops the points given for it.
    /// </summary>
    public class Circle : DBObject
    {
    }
}
