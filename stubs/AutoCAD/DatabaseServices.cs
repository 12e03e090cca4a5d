// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): a drawing held in
// memory, with the objects, transactions and cloning that the plug-in uses. There is no undo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum DuplicateRecordCloning
    {
        Ignore = 1
    }

    public enum DxfCode
    {
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001
    }

    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    // An id holds the object itself.
    public struct ObjectId
    {
        internal readonly DBObject Object;

        internal ObjectId(DBObject obj)
        {
            Object = obj;
        }

        public static ObjectId Null
        {
            get { return new ObjectId(); }
        }

        public bool IsNull
        {
            get { return Object == null; }
        }

        public Database Database
        {
            get { return Object == null ? null : Object.Database; }
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return ReferenceEquals(a.Object, b.Object);
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && this == (ObjectId)obj;
        }

        public override int GetHashCode()
        {
            return Object == null ? 0 : Object.GetHashCode();
        }
    }

    public class ObjectIdCollection : System.Collections.ObjectModel.Collection<ObjectId>
    {
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable
    {
        internal readonly List<TypedValue> Values = new List<TypedValue>();

        public ResultBuffer(params TypedValue[] values)
        {
            Values.AddRange(values);
        }

        public void Add(TypedValue value)
        {
            Values.Add(value);
        }

        public ResultBufferEnumerator GetEnumerator()
        {
            return new ResultBufferEnumerator(Values);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ResultBufferEnumerator : IEnumerator
    {
        private readonly List<TypedValue> values;
        private int index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values)
        {
            this.values = values;
        }

        public TypedValue Current
        {
            get { return values[index]; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return ++index < values.Count;
        }

        public void Reset()
        {
            index = -1;
        }
    }

    public struct IdPair
    {
        internal IdPair(ObjectId value)
        {
            Value = value;
        }

        public ObjectId Value { get; }
    }

    public class IdMapping
    {
        private readonly Dictionary<ObjectId, IdPair> pairs = new Dictionary<ObjectId, IdPair>();

        public IdPair Lookup(ObjectId key)
        {
            return pairs[key];
        }

        internal void Add(ObjectId key, ObjectId value)
        {
            pairs[key] = new IdPair(value);
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction(this);
        }

        /// <summary>
        /// Does nothing here; AutoCAD queues changed objects for a display update.
        /// </summary>
        public void QueueForGraphicsFlush()
        {
        }
    }

    // The objects that a transaction opens are closed when it ends.
    public class Transaction : IDisposable
    {
        private readonly List<DBObject> opened = new List<DBObject>();

        internal Transaction(TransactionManager manager)
        {
            TransactionManager = manager;
        }

        public TransactionManager TransactionManager { get; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        /// <summary>
        /// mode is never checked, so an object opened ForRead can be changed here, while AutoCAD
        /// throws eNotOpenForWrite.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull || (id.Object.IsErased && !openErased))
            {
                throw new InvalidOperationException(id.IsNull ? "eNullObjectId" : "eWasErased");
            }
            opened.Add(id.Object);
            id.Object.OpenCount++;
            return id.Object;
        }

        /// <summary>
        /// Does nothing: an object joins a database by AppendEntity alone, while AutoCAD needs this
        /// call for a new object to be closed with the transaction.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        /// <summary>
        /// Changes stay whether Commit is called or not; AutoCAD undoes the changes of a
        /// transaction disposed without Commit.
        /// </summary>
        public void Commit()
        {
        }

        public void Dispose()
        {
            opened.ForEach(o => o.OpenCount--);
            opened.Clear();
        }
    }

    public class DBObject
    {
        public Database Database { get; private set; }
        public Handle Handle { get; private set; }
        public ObjectId OwnerId { get; private set; }
        public bool IsErased { get; private set; }
        public ResultBuffer XData { get; set; }
        internal int OpenCount;

        public ObjectId ObjectId
        {
            get { return Database == null ? ObjectId.Null : new ObjectId(this); }
        }

        public void Erase()
        {
            // Sets the flag without any open check, while AutoCAD needs the object open for write.
            IsErased = true;
        }

        // A copy that belongs to no database yet.
        public virtual object Clone()
        {
            DBObject copy = (DBObject)MemberwiseClone();
            copy.Database = null;
            copy.Handle = new Handle();
            copy.OwnerId = ObjectId.Null;
            copy.IsErased = false;
            copy.XData = XData == null ? null : new ResultBuffer(XData.Values.ToArray());
            return copy;
        }

        // Makes the object part of the database, with the next handle.
        internal virtual ObjectId AddTo(Database db, ObjectId ownerId)
        {
            Database = db;
            Handle = new Handle(db.NextHandle++);
            OwnerId = ownerId;
            db.Objects[Handle.Value] = this;
            return ObjectId;
        }
    }

    public class LayerTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class LayerTable : DBObject
    {
        internal readonly List<LayerTableRecord> Records = new List<LayerTableRecord>();

        public ObjectId this[string name]
        {
            get
            {
                if (OpenCount == 0)
                {
                    throw new InvalidOperationException("eNotOpenForRead");
                }
                // A name not in the table gives a NullReferenceException here, while AutoCAD
                // throws eKeyNotFound.
                return Find(name).ObjectId;
            }
        }

        public bool Has(string name)
        {
            return Find(name) != null;
        }

        private LayerTableRecord Find(string name)
        {
            return Records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // The record of that name, which is added when the table has none.
        internal ObjectId Get(string name)
        {
            if (!Has(name))
            {
                LayerTableRecord record = new LayerTableRecord { Name = name };
                record.AddTo(Database, ObjectId);
                Records.Add(record);
            }
            return Find(name).ObjectId;
        }
    }

    public class BlockTableRecord : DBObject, IEnumerable
    {
        private readonly List<Entity> entities = new List<Entity>();

        public bool IsFromExternalReference { get; internal set; }

        public ObjectId AppendEntity(Entity entity)
        {
            entities.Add(entity);
            return entity.AddTo(Database, ObjectId);
        }

        // The entities that are not erased.
        public IEnumerator GetEnumerator()
        {
            return entities.Where(e => !e.IsErased).Select(e => e.ObjectId).GetEnumerator();
        }
    }

    public class Entity : DBObject
    {
        // Picks within this distance of an entity's segments hit it.
        private const double PickDistance = 0.5;

        public ObjectId LayerId { get; set; }

        public string Layer
        {
            get { return ((LayerTableRecord)LayerId.Object).Name; }
        }

        /// <summary>
        /// Only Line, PolylineVertex3d and Polyline3d override this, so text, multiline text, block
        /// references and dimensions stay put, while AutoCAD transforms every entity.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform)
        {
        }

        internal virtual Point3d[] Points
        {
            get { return new Point3d[0]; }
        }

        // The block whose entities draw this entity, if any, and where they are drawn.
        internal virtual ObjectId Graphics
        {
            get { return ObjectId.Null; }
        }

        internal virtual Matrix3d GraphicsTransform
        {
            get { return Matrix3d.Identity; }
        }

        // The first segment (for one point, the point) that the pick hits, or -1.
        internal int HitSegment(Point3d pick, Matrix3d transform)
        {
            Point3d[] p = Points.Select(q => q.TransformBy(transform)).ToArray();
            for (int i = 0; i < Math.Max(p.Length - 1, p.Length); i++)
            {
                Point3d a = p[i], b = p[Math.Min(i + 1, p.Length - 1)];
                double dx = b.X - a.X, dy = b.Y - a.Y, length = dx * dx + dy * dy;
                double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((pick.X - a.X) * dx + (pick.Y - a.Y) * dy) / length));
                double ex = a.X + t * dx - pick.X, ey = a.Y + t * dy - pick.Y;
                if (Math.Sqrt(ex * ex + ey * ey) <= PickDistance)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class Line : Entity
    {
        public Line(Point3d pointer1, Point3d pointer2)
        {
            StartPoint = pointer1;
            EndPoint = pointer2;
        }

        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }

        internal override Point3d[] Points
        {
            get { return new[] { StartPoint, EndPoint }; }
        }

        public override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }
    }

    public class PolylineVertex3d : Entity
    {
        public PolylineVertex3d(Point3d position)
        {
            Position = position;
        }

        public Point3d Position { get; set; }

        public override void TransformBy(Matrix3d transform)
        {
            Position = Position.TransformBy(transform);
        }
    }

    public class Vertex2d : Entity
    {
    }

    public class Polyline3d : Entity, IEnumerable
    {
        internal List<PolylineVertex3d> Vertices = new List<PolylineVertex3d>();

        internal override Point3d[] Points
        {
            get { return Vertices.Select(v => v.Position).ToArray(); }
        }

        /// <summary>
        /// Works on a polyline not yet in a database, whose vertices join the database when the
        /// polyline is appended; AutoCAD needs the polyline in a database first.
        /// </summary>
        public void AppendVertex(PolylineVertex3d vertexToAppend)
        {
            Vertices.Add(vertexToAppend);
        }

        public IEnumerator GetEnumerator()
        {
            return Vertices.Select(v => v.ObjectId).GetEnumerator();
        }

        public override void TransformBy(Matrix3d transform)
        {
            Vertices.ForEach(v => v.TransformBy(transform));
        }

        public override object Clone()
        {
            Polyline3d copy = (Polyline3d)base.Clone();
            copy.Vertices = Vertices.Select(v => (PolylineVertex3d)v.Clone()).ToList();
            return copy;
        }

        internal override ObjectId AddTo(Database db, ObjectId ownerId)
        {
            ObjectId id = base.AddTo(db, ownerId);
            Vertices.ForEach(v => v.AddTo(db, id));
            return id;
        }
    }

    public class DBText : Entity
    {
        public Point3d Position { get; set; }

        internal override Point3d[] Points
        {
            get { return new[] { Position }; }
        }
    }

    public class MText : Entity
    {
        public Point3d Location { get; set; }

        internal override Point3d[] Points
        {
            get { return new[] { Location }; }
        }
    }

    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public ObjectId BlockTableRecord { get; }

        /// <summary>
        /// Position and rotation only: no scale factors or normal, which AutoCAD's block transform
        /// also applies.
        /// </summary>
        public Matrix3d BlockTransform
        {
            get { return Matrix3d.Displacement(Position) * Matrix3d.RotationAboutZ(Rotation); }
        }

        internal override ObjectId Graphics
        {
            get { return BlockTableRecord; }
        }

        internal override Matrix3d GraphicsTransform
        {
            get { return BlockTransform; }
        }
    }

    // A dimension is drawn by the entities of its block, in world coordinates.
    public abstract class Dimension : Entity
    {
        internal ObjectId DimBlockId;

        internal override ObjectId Graphics
        {
            get { return DimBlockId; }
        }
    }

    public class RotatedDimension : Dimension
    {
    }

    public class AlignedDimension : Dimension
    {
    }

    public class ArcDimension : Dimension
    {
    }

    public class DiametricDimension : Dimension
    {
    }

    public class LineAngularDimension2 : Dimension
    {
    }

    public class OrdinateDimension : Dimension
    {
    }

    public class Point3AngularDimension : Dimension
    {
    }

    public class RadialDimension : Dimension
    {
    }

    public class RadialDimensionLarge : Dimension
    {
    }
}
