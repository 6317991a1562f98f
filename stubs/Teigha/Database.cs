// Stand-in for Teigha.NET's drawing database (Teigha.DatabaseServices), which can't be had here.
// It holds only the members that this project calls. ReadDwgFile loads the drawing from its ASCII
// DXF form; objects are opened straight from the database, so transactions have nothing to do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    public enum OpenMode
    {
        ForRead
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public DBObject GetObject(OpenMode mode, bool openErased = false, bool forceOpenOnLockedLayer = false) => Target;
    }

    public abstract class DBObject : IDisposable
    {
        internal ObjectId Id => new ObjectId(this);

        internal virtual string ClassName => "AcDb" + GetType().Name;

        public RXClass GetRXClass() => new RXClass(ClassName);

        public void Dispose()
        {
        }
    }

    public class Database : IDisposable
    {
        private readonly BlockTable blockTable = new BlockTable();
        private readonly LayerTable layerTable = new LayerTable();

        /// <summary>
        /// A new database holds layer "0", model space and paper space.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            // These records are made whatever buildDefaultDrawing is; in Teigha, false gives an
            // empty database meant to have a file read into it.
            layerTable.Records.Add(new LayerTableRecord { Name = "0" });
            blockTable.Records.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            blockTable.Records.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
        }

        public ObjectId BlockTableId => blockTable.Id;
        public ObjectId LayerTableId => layerTable.Id;
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        /// <summary>
        /// shareMode, allowCPConversion and password are ignored here, and what is read is added to
        /// the records already held rather than replacing the database's contents, as Teigha does.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare shareMode, bool allowCPConversion, string password) =>
            DxfReader.Read(fileName, blockTable, layerTable);

        public void Dispose()
        {
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased = false, bool forceOpenOnLockedLayer = false) =>
            id.GetObject(mode);

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; internal set; }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        internal const string PaperSpace = "*Paper_Space";

        internal Point3d Origin { get; set; }
        internal List<Entity> Entities { get; } = new List<Entity>();

        public IEnumerator<ObjectId> GetEnumerator() => Entities.Select(e => e.Id).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Records are found by name without regard to case, and listed in the order they were added.
    /// </summary>
    public abstract class SymbolTable : DBObject
    {
        internal List<SymbolTableRecord> Records { get; } = new List<SymbolTableRecord>();

        public ObjectId this[string key] => Find(key).Id;

        internal SymbolTableRecord Find(string name) =>
            Records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new KeyNotFoundException("The drawing has no record named " + name + ".");

        public SymbolTableEnumerator GetEnumerator() => new SymbolTableEnumerator(Records.Select(r => r.Id).GetEnumerator());
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class SymbolTableEnumerator : IDisposable
    {
        private readonly IEnumerator<ObjectId> ids;

        internal SymbolTableEnumerator(IEnumerator<ObjectId> ids)
        {
            this.ids = ids;
        }

        public ObjectId Current => ids.Current;

        public bool MoveNext() => ids.MoveNext();

        public void Dispose() => ids.Dispose();
    }
}
