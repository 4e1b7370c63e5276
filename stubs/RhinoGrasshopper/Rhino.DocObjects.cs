// Stand-in for the Rhino/Grasshopper SDK (Rhino, Rhino.DocObjects): the active document's object table,
// into which the host puts meshes with user strings, and in which TRfemGH finds them by Guid.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public ObjectTable Objects { get; } = new ObjectTable();
    }
}

namespace Rhino.DocObjects
{
    public class ObjectAttributes
    {
        readonly NameValueCollection userStrings = new NameValueCollection();

        public bool SetUserString(string key, string value)
        {
            // Setting a key to null here keeps the key with a null value; Rhino deletes the key
            // instead.
            userStrings[key] = value;
            return true;
        }

        public NameValueCollection GetUserStrings() => new NameValueCollection(userStrings);
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
    }

    public class ObjectTable
    {
        readonly Dictionary<Guid, RhinoObject> objects = new Dictionary<Guid, RhinoObject>();

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes)
        {
            var id = Guid.NewGuid();
            objects[id] = new RhinoObject(mesh, attributes);
            return id;
        }

        public RhinoObject Find(Guid id) => objects.TryGetValue(id, out var found) ? found : null;
    }
}
