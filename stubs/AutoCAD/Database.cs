// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices.Database). DWG can't be
// read here: ReadDwgFile reads the stand-in's plain-text drawing file instead (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> Objects = new Dictionary<long, DBObject>();
        internal long NextHandle = 1;
        private readonly LayerTable layers = new LayerTable();

        /// <summary>
        /// Both flags are ignored: layer 0 and a current space are always made, while AutoCAD
        /// builds a drawing's default objects only when buildDefaultDrawing is true.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            LayerTableId = layers.AddTo(this, ObjectId.Null);
            Clayer = layers.Get("0");
            CurrentSpaceId = new BlockTableRecord().AddTo(this, ObjectId.Null);
            TransactionManager = new TransactionManager();
        }

        public string OriginalFileName { get; private set; }
        public ObjectId CurrentSpaceId { get; }
        public ObjectId Clayer { get; set; }
        public ObjectId LayerTableId { get; }
        public TransactionManager TransactionManager { get; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// createIfNotFound and identifier are ignored, so a handle not in the drawing throws
        /// KeyNotFoundException; AutoCAD creates an id for it when createIfNotFound is true.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            return Objects[objHandle.Value].ObjectId;
        }

        // Entities are copied into the owner, their layers matched by name or cloned; a layer
        // record is cloned into the owner's layer table unless one of its name is there.
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            // cloning and deferTranslation are ignored, and mapping gets only the ids passed in,
            // while AutoCAD also maps each object it clones along with them.
            Database target = id.Database;
            foreach (ObjectId sourceId in identifiers)
            {
                Entity entity = sourceId.Object as Entity;
                if (entity == null)
                {
                    mapping.Add(sourceId, target.layers.Get(((LayerTableRecord)sourceId.Object).Name));
                    continue;
                }
                Entity copy = (Entity)entity.Clone();
                copy.LayerId = target.layers.Get(entity.Layer);
                mapping.Add(sourceId, ((BlockTableRecord)id.Object).AppendEntity(copy));
            }
        }

        /// <summary>
        /// Only marks the database disposed, so its objects stay usable, while AutoCAD frees the
        /// database it wraps.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
        }

        // Reads the stand-in's drawing file, one item a line (see README).
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            OriginalFileName = Path.GetFullPath(fileName);
            Dictionary<string, BlockTableRecord> blocks = new Dictionary<string, BlockTableRecord>(StringComparer.OrdinalIgnoreCase);
            BlockTableRecord owner = (BlockTableRecord)CurrentSpaceId.Object;
            Entity entity = null;
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] w = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                {
                    continue;
                }
                string layer = w.Length > 1 ? w[1] : null;
                switch (w[0].ToUpperInvariant())
                {
                    case "LAYER":
                        layers.Get(w[1]);
                        continue;
                    case "CLAYER":
                        Clayer = layers.Get(w[1]);
                        continue;
                    case "BLOCK":
                        owner = blocks[w[1]] = new BlockTableRecord();
                        owner.AddTo(this, ObjectId.Null);
                        continue;
                    case "END":
                        owner = (BlockTableRecord)CurrentSpaceId.Object;
                        continue;
                    case "XREF":
                        blocks[w[1]] = ReadXref(w[1], Path.Combine(Path.GetDirectoryName(OriginalFileName), w[2]));
                        continue;
                    case "XDATA":
                        entity.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, w[1]),
                            new TypedValue((int)DxfCode.ExtendedDataAsciiString, string.Join(" ", w.Skip(2))));
                        continue;
                    case "LINE":
                        entity = new Line(Point(w[2]), Point(w[3]));
                        break;
                    case "PLINE3D":
                        Polyline3d polyline = new Polyline3d();
                        foreach (string p in w.Skip(2))
                        {
                            polyline.AppendVertex(new PolylineVertex3d(Point(p)));
                        }
                        entity = polyline;
                        break;
                    case "TEXT":
                        entity = new DBText { Position = Point(w[2]) };
                        break;
                    case "MTEXT":
                        entity = new MText { Location = Point(w[2]) };
                        break;
                    case "INSERT":
                        layer = w[2];
                        double degrees = w.Length > 4 ? double.Parse(w[4], CultureInfo.InvariantCulture) : 0;
                        entity = new BlockReference(Point(w[3]), blocks[w[1]].ObjectId) { Rotation = degrees * Math.PI / 180 };
                        break;
                    case "DIMENSION":
                        layer = w[2];
                        entity = new RotatedDimension { DimBlockId = blocks[w[1]].ObjectId };
                        break;
                    default:
                        throw new InvalidDataException(fileName + ": " + line);
                }
                entity.LayerId = layers.Get(layer);
                owner.AppendEntity(entity);
            }
        }

        // An xref block is the model space of the xref's own database, whose layers but 0 are
        // shown with the xref's name before a bar.
        private static BlockTableRecord ReadXref(string name, string fileName)
        {
            Database xref = new Database(false, true);
            xref.ReadDwgFile(fileName, FileShare.Read, true, null);
            foreach (LayerTableRecord record in xref.layers.Records.Where(r => r.Name != "0"))
            {
                record.Name = name + "|" + record.Name;
            }
            BlockTableRecord block = (BlockTableRecord)xref.CurrentSpaceId.Object;
            block.IsFromExternalReference = true;
            return block;
        }

        private static Point3d Point(string text)
        {
            Point3d point;
            if (!Point3d.TryParse(text, out point))
            {
                throw new InvalidDataException("Not a point: " + text);
            }
            return point;
        }
    }
}
