// Stand-in for AutoCAD's drawing database (Autodesk.AutoCAD.DatabaseServices): object ids,
// transactions, symbol tables, deep cloning and the services the plug-in asks of its host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>
    /// What every database object is drawn through. Disposing frees nothing here: the objects are
    /// all managed.
    /// </summary>
    public abstract class Drawable : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public static ObjectId Null => default(ObjectId);

        public bool IsNull => Target == null;

        public DBObject GetObject(OpenMode mode)
        {
            if (Target == null)
                throw new InvalidOperationException("eNullObjectId");
            return Target;
        }

        public bool Equals(ObjectId other) => ReferenceEquals(Target, other.Target);
        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);
        public override int GetHashCode() => Target == null ? 0 : Target.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection()
        {
        }

        public ObjectIdCollection(ObjectId[] ids) : base(ids)
        {
        }
    }

    public class DBObjectCollection : System.Collections.ObjectModel.Collection<DBObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DBObject : GraphicsInterface.Drawable
    {
        private readonly string rxClassName;

        protected DBObject(string rxClassName)
        {
            this.rxClassName = rxClassName;
        }

        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public ObjectId Id => ObjectId;
        public ObjectId OwnerId { get; internal set; }
        public Database Database { get; internal set; }

        public RXClass GetRXClass() => new RXClass(rxClassName);

        public void UpgradeOpen()
        {
        }

        /// <summary>
        /// A copy outside the database, as deep cloning and exploding make.
        /// </summary>
        internal virtual DBObject Copy()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.Database = null;
            copy.OwnerId = ObjectId.Null;
            return copy;
        }
    }

    public class Database
    {
        public Database()
        {
            TransactionManager = new TransactionManager();
            var blocks = new BlockTable();
            var layers = new LayerTable();
            Attach(blocks, ObjectId.Null);
            Attach(layers, ObjectId.Null);
            BlockTableId = blocks.ObjectId;
            LayerTableId = layers.ObjectId;
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            layers.Add(new LayerTableRecord { Name = "0" });
        }

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public TransactionManager TransactionManager { get; }

        /// <summary>
        /// Makes the object a member of this database; within a transaction it goes again if that
        /// transaction ends without Commit.
        /// </summary>
        internal ObjectId Attach(DBObject obj, ObjectId owner)
        {
            obj.Database = this;
            obj.OwnerId = owner;
            TransactionManager.TopTransaction?.Added.Add(obj);
            return obj.ObjectId;
        }

        /// <summary>
        /// Copies the objects into the owner, a block table record, and records each copy under
        /// its source id as a cloned primary pair.
        /// </summary>
        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferTranslation)
        {
            var owner = (BlockTableRecord)id.GetObject(OpenMode.ForWrite);
            foreach (ObjectId source in identifiers)
            {
                var copy = (Entity)source.GetObject(OpenMode.ForRead).Copy();
                mapping.Add(new IdPair(source, owner.AppendEntity(copy), true, true));
            }
        }
    }

    public class IdPair
    {
        public IdPair(ObjectId key, ObjectId value, bool isCloned, bool isPrimary)
        {
            Key = key;
            Value = value;
            IsCloned = isCloned;
            IsPrimary = isPrimary;
        }

        public ObjectId Key { get; }
        public ObjectId Value { get; }
        public bool IsCloned { get; }
        public bool IsPrimary { get; }
    }

    public class IdMapping : List<IdPair>
    {
    }

    public class TransactionManager
    {
        private readonly List<Transaction> open = new List<Transaction>();

        public Transaction TopTransaction => open.LastOrDefault();

        public Transaction StartTransaction()
        {
            var transaction = new Transaction(this);
            open.Add(transaction);
            return transaction;
        }

        internal void End(Transaction transaction) => open.Remove(transaction);
    }

    /// <summary>
    /// Objects added while it is open leave the database again unless it is committed.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly TransactionManager manager;
        private bool ended;

        internal Transaction(TransactionManager manager)
        {
            this.manager = manager;
        }

        internal List<DBObject> Added { get; } = new List<DBObject>();

        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
            ended = true;
            manager.End(this);
            manager.TopTransaction?.Added.AddRange(Added);
        }

        public void Dispose()
        {
            if (ended)
                return;
            ended = true;
            manager.End(this);
            foreach (DBObject obj in Added)
            {
                if (obj.OwnerId.Target is BlockTableRecord owner)
                    owner.Remove(obj);
                obj.Database = null;
            }
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        protected SymbolTableRecord(string rxClassName) : base(rxClassName)
        {
        }

        public string Name { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        protected SymbolTable(string rxClassName) : base(rxClassName)
        {
        }

        private SymbolTableRecord Find(string name) =>
            records.FirstOrDefault(r => r.Database != null && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Has(string name) => Find(name) != null;

        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new ArgumentException("eKeyNotFound: " + name);

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Has(record.Name))
                throw new ArgumentException("eDuplicateRecordName: " + record.Name);
            records.Add(record);
            return Database.Attach(record, ObjectId);
        }

        public IEnumerator GetEnumerator() => records.Where(r => r.Database != null).Select(r => r.ObjectId).GetEnumerator();
    }

    public class BlockTable : SymbolTable
    {
        public BlockTable() : base("AcDbBlockTable")
        {
        }
    }

    public class LayerTable : SymbolTable
    {
        public LayerTable() : base("AcDbLayerTable")
        {
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public LayerTableRecord() : base("AcDbLayerTableRecord")
        {
        }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";

        private readonly List<Entity> entities = new List<Entity>();

        public BlockTableRecord() : base("AcDbBlockTableRecord")
        {
        }

        public ObjectId AppendEntity(Entity entity)
        {
            entities.Add(entity);
            return Database.Attach(entity, ObjectId);
        }

        internal void Remove(DBObject obj) => entities.Remove(obj as Entity);

        public IEnumerator GetEnumerator() => entities.Select(e => e.ObjectId).ToList().GetEnumerator();
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        public static Database WorkingDatabase => ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;

        public string Product => "AutoCAD";

        public string releaseMarketVersion => "2024";
    }

    public static class SymbolUtilityServices
    {
        /// <summary>
        /// Refuses an empty name and one with a character a symbol name can't hold.
        /// </summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            string forbidden = allowVerticalBar ? "<>/\\\":;?*,=`" : "<>/\\\":;?*,=`|";
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(forbidden.ToCharArray()) >= 0 || name.Trim() != name)
                throw new ArgumentException("eInvalidInput: " + name);
        }
    }
}
