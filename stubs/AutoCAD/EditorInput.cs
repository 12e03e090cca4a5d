// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.EditorInput): prompts answered on standard
// input, messages written to standard output, and picking by point.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Error,
        Cancel
    }

    public enum SelectionMethod
    {
        NonGraphical
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId, Point3d pickedPoint)
            : base(status, null)
        {
            ObjectId = objectId;
            PickedPoint = pickedPoint;
        }

        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class PromptNestedEntityResult : PromptEntityResult
    {
        private readonly ObjectId[] containers;

        internal PromptNestedEntityResult(PromptStatus status, ObjectId objectId, Point3d pickedPoint, ObjectId[] containers)
            : base(status, objectId, pickedPoint)
        {
            this.containers = containers;
        }

        // Innermost first.
        public ObjectId[] GetContainers()
        {
            return containers;
        }
    }

    public class KeywordCollection : List<string>
    {
        public string Default { get; set; }
    }

    public class PromptKeywordOptions
    {
        public PromptKeywordOptions(string messageAndKeywords)
        {
            Message = messageAndKeywords;
        }

        public string Message { get; }
        public bool AllowNone { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptNestedEntityOptions
    {
        public PromptNestedEntityOptions(string message)
        {
        }

        public Point3d NonInteractivePickPoint { get; set; }
        public bool UseNonInteractivePickPoint { get; set; }
    }

    public class SelectedObject
    {
        /// <summary>
        /// method and gsMarker are dropped and only the id is kept, while AutoCAD's SelectedObject
        /// also reports them.
        /// </summary>
        public SelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
    }

    public delegate void PromptForEntityEndingEventHandler(object sender, PromptForEntityEndingEventArgs e);

    public class PromptForEntityEndingEventArgs : EventArgs
    {
        internal PromptForEntityEndingEventArgs(PromptEntityResult result)
        {
            Result = result;
        }

        public PromptEntityResult Result { get; private set; }

        public void ReplaceSelectedObject(SelectedObject replacement)
        {
            Result = new PromptEntityResult(Result.Status, replacement.ObjectId, Result.PickedPoint);
        }
    }

    public class Editor
    {
        private readonly Document document;

        // Set when a prompt was cancelled, for the command runner.
        internal bool Cancelled;

        internal Editor(Document document)
        {
            this.document = document;
        }

        public event PromptForEntityEndingEventHandler PromptForEntityEnding;

        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        // A keyword or its start, in any case; Enter gives the default.
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            string defaultText = options.Keywords.Default == null ? "" : " <" + options.Keywords.Default + ">";
            while (true)
            {
                Console.Write(options.Message + " [" + string.Join("/", options.Keywords) + "]" + defaultText + ": ");
                string answer = ReadLine();
                if (answer == null)
                {
                    return new PromptResult(PromptStatus.Cancel, null);
                }
                // AllowNone is ignored: Enter with no default gives null and asks again, while
                // AutoCAD with AllowNone set returns status None.
                string keyword = answer.Length == 0 ? options.Keywords.Default
                    : options.Keywords.FirstOrDefault(k => k.StartsWith(answer, StringComparison.OrdinalIgnoreCase));
                if (keyword != null)
                {
                    return new PromptResult(PromptStatus.OK, keyword);
                }
                Console.WriteLine("Invalid option keyword.");
            }
        }

        // Host side: reads a point "x,y" and picks the top-level entity under it. The handlers of
        // PromptForEntityEnding may replace the result.
        public PromptEntityResult GetEntity(string message)
        {
            Console.Write(message);
            string answer = ReadLine();
            Point3d point;
            PromptEntityResult result = new PromptEntityResult(answer == null ? PromptStatus.Cancel : PromptStatus.Error, ObjectId.Null, new Point3d());
            if (answer != null && Point3d.TryParse(answer, out point))
            {
                List<ObjectId> containers = new List<ObjectId>();
                Entity hit = Pick(point, containers);
                if (hit != null)
                {
                    // The outermost container, or the entity itself (a vertex's polyline).
                    ObjectId picked = containers.Count > 0 ? containers.Last() : hit is PolylineVertex3d ? hit.OwnerId : hit.ObjectId;
                    result = new PromptEntityResult(PromptStatus.OK, picked, point);
                }
            }
            PromptForEntityEndingEventArgs e = new PromptForEntityEndingEventArgs(result);
            PromptForEntityEnding?.Invoke(this, e);
            return e.Result;
        }

        // The innermost entity under the pick point (on a 3D polyline, the vertex that starts the
        // hit segment) and its containers, innermost first.
        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            List<ObjectId> containers = new List<ObjectId>();
            // The pick is always NonInteractivePickPoint, whether UseNonInteractivePickPoint is
            // set or not, and the options' message is dropped; AutoCAD asks the user to pick when
            // UseNonInteractivePickPoint is false.
            Entity hit = Pick(options.NonInteractivePickPoint, containers);
            return new PromptNestedEntityResult(hit == null ? PromptStatus.Error : PromptStatus.OK, hit == null ? ObjectId.Null : hit.ObjectId,
                options.NonInteractivePickPoint, containers.ToArray());
        }

        private string ReadLine()
        {
            string answer = Console.ReadLine();
            Cancelled |= answer == null;
            return answer == null ? null : answer.Trim();
        }

        private Entity Pick(Point3d point, List<ObjectId> containers)
        {
            return Pick((BlockTableRecord)document.Database.CurrentSpaceId.Object, Matrix3d.Identity, point, containers);
        }

        private static Entity Pick(BlockTableRecord block, Matrix3d transform, Point3d point, List<ObjectId> containers)
        {
            foreach (ObjectId id in block)
            {
                Entity entity = id.Object as Entity;
                if (entity == null)
                {
                    continue;
                }
                if (!entity.Graphics.IsNull)
                {
                    Entity hit = Pick((BlockTableRecord)entity.Graphics.Object, transform * entity.GraphicsTransform, point, containers);
                    if (hit != null)
                    {
                        containers.Add(id);
                        return hit;
                    }
                    continue;
                }
                int segment = entity.HitSegment(point, transform);
                if (segment >= 0)
                {
                    return entity is Polyline3d ? ((Polyline3d)entity).Vertices[segment] : entity;
                }
            }
            return null;
        }
    }
}
