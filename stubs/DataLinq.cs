// Stand-in for the phone's local database (LINQ to SQL on isostore): rows kept in one file of the
// app's isolated storage, queried with LINQ over the table's rows.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;

namespace System.Data.Linq.Mapping
{
    public enum AutoSync { Default, Always, Never, OnInsert, OnUpdate }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute { public string Name { get; set; } }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public bool IsVersion { get; set; }
        public bool CanBeNull { get; set; }
        public string DbType { get; set; }
        public AutoSync AutoSync { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class AssociationAttribute : Attribute
    {
        public string Storage { get; set; }
        public string ThisKey { get; set; }
        public string OtherKey { get; set; }
        public bool IsForeignKey { get; set; }
    }
}

namespace System.Data.Linq
{
    public sealed class Binary { }

    /// <summary>The database file: its schema version and, per table, its columns, next key and rows.</summary>
    internal sealed class DatabaseFile
    {
        public int Version { get; set; }
        public Dictionary<string, StoredTable> Tables { get; set; } = new Dictionary<string, StoredTable>();
    }

    internal sealed class StoredTable
    {
        public int NextId { get; set; } = 1;
        public List<string> Columns { get; set; } = new List<string>();
        public List<Dictionary<string, JsonElement>> Rows { get; set; } = new List<Dictionary<string, JsonElement>>();
    }

    /// <summary>How an entity class maps to its table: the [Column] members and the [Association]s.</summary>
    internal sealed class EntityMapping
    {
        private static readonly Dictionary<Type, EntityMapping> cache = new Dictionary<Type, EntityMapping>();
        public string Table;
        public List<MemberInfo> Columns = new List<MemberInfo>();
        public MemberInfo Key;
        public bool KeyIsGenerated;
        public List<KeyValuePair<FieldInfo, AssociationAttribute>> Associations = new List<KeyValuePair<FieldInfo, AssociationAttribute>>();

        public static EntityMapping Of(Type type)
        {
            EntityMapping mapping;
            if (cache.TryGetValue(type, out mapping)) return mapping;
            mapping = new EntityMapping();
            var table = type.GetCustomAttribute<TableAttribute>();
            mapping.Table = table == null || table.Name == null ? type.Name : table.Name;
            foreach (var member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var column = member.GetCustomAttribute<ColumnAttribute>();
                // Version columns are left out of the mapping, so this stub never checks them;
                // LINQ to SQL compares them on update and throws ChangeConflictException when the
                // row has changed underneath.
                if (column != null && !column.IsVersion)
                {
                    mapping.Columns.Add(member);
                    if (column.IsPrimaryKey) { mapping.Key = member; mapping.KeyIsGenerated = column.IsDbGenerated; }
                }
                var association = member.GetCustomAttribute<AssociationAttribute>();
                if (association != null)
                    mapping.Associations.Add(new KeyValuePair<FieldInfo, AssociationAttribute>(type.GetField(association.Storage, BindingFlags.Instance | BindingFlags.NonPublic), association));
            }
            return cache[type] = mapping;
        }

        public static Type TypeOf(MemberInfo member) { return member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType; }

        public static object Get(object entity, string name)
        {
            var member = entity.GetType().GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)[0];
            return member is PropertyInfo ? ((PropertyInfo)member).GetValue(entity) : ((FieldInfo)member).GetValue(entity);
        }

        public static void Set(object entity, MemberInfo member, object value)
        {
            if (member is PropertyInfo) ((PropertyInfo)member).SetValue(entity, value);
            else ((FieldInfo)member).SetValue(entity, value);
        }

        public void CheckColumns(StoredTable table)
        {
            // A missing column raises InvalidOperationException in this stub, whereas SQL Server
            // Compact reports it as a SqlCeException.
            foreach (var column in Columns)
                if (!table.Columns.Contains(column.Name)) throw new InvalidOperationException("The column name is not valid. [ Column name = " + column.Name + " ]");
        }
    }

    /// <summary>Opens the database that "Data Source=isostore:/Name.sdf" names and fills the derived context's Table fields.</summary>
    public class DataContext : IDisposable
    {
        private readonly string fileName;
        private readonly Dictionary<Type, ITable> tables = new Dictionary<Type, ITable>();

        public DataContext(string fileOrConnection)
        {
            // Only the Data Source part of the connection string is read, and settings such as
            // Password or Max Database Size are ignored here; the phone's provider applies them.
            string source = fileOrConnection.Split(';').Select(p => p.Trim()).First(p => p.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase));
            fileName = source.Substring(12).Replace("isostore:", "").TrimStart('/');
            foreach (var field in TableFields()) field.SetValue(this, GetTable(field.FieldType.GetGenericArguments()[0]));
        }

        internal ITable GetTable(Type entityType)
        {
            ITable table;
            if (!tables.TryGetValue(entityType, out table))
                tables[entityType] = table = (ITable)Activator.CreateInstance(typeof(Table<>).MakeGenericType(entityType), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
            return table;
        }

        public bool DatabaseExists() { return Store.FileExists(fileName); }

        public void CreateDatabase()
        {
            if (DatabaseExists()) throw new InvalidOperationException("Database already exists.");
            var file = new DatabaseFile();
            foreach (var field in TableFields())
            {
                var mapping = EntityMapping.Of(field.FieldType.GetGenericArguments()[0]);
                file.Tables[mapping.Table] = new StoredTable { Columns = mapping.Columns.Select(c => c.Name).ToList() };
            }
            Write(file);
        }

        /// <summary>Writes the pending inserts, deletes and changed rows of every table.</summary>
        public void SubmitChanges()
        {
            var file = Read();
            foreach (var table in tables.Values) table.Apply(file);
            Write(file);
        }

        /// <summary>
        /// Disposes nothing, because this stub holds no open connection; LINQ to SQL's Dispose
        /// releases the context's connection.
        /// </summary>
        public void Dispose() { }

        private IEnumerable<FieldInfo> TableFields()
        {
            return GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Table<>));
        }

        private static IsolatedStorageFile Store { get { return IsolatedStorageFile.GetUserStoreForApplication(); } }

        internal DatabaseFile Read()
        {
            using (var stream = new IsolatedStorageFileStream(fileName, FileMode.Open, Store))
                return JsonSerializer.Deserialize<DatabaseFile>(stream);
        }

        internal void Write(DatabaseFile file)
        {
            using (var stream = new IsolatedStorageFileStream(fileName, FileMode.Create, Store))
                JsonSerializer.Serialize(stream, file);
        }
    }

    internal interface ITable
    {
        IEnumerable Rows();
        IQueryable Queryable();
        void Apply(DatabaseFile file);
    }

    /// <summary>
    /// One table of a context. Queries read the file's rows, giving one instance per row within the
    /// context; a row's entity is tracked through PropertyChanging once it is read or inserted.
    /// </summary>
    public sealed class Table<TEntity> : IOrderedQueryable<TEntity>, ITable where TEntity : class
    {
        private readonly DataContext context;
        private readonly EntityMapping mapping = EntityMapping.Of(typeof(TEntity));
        private readonly Dictionary<object, TEntity> identity = new Dictionary<object, TEntity>();
        private readonly List<TEntity> inserts = new List<TEntity>();
        private readonly List<TEntity> deletes = new List<TEntity>();
        private readonly HashSet<TEntity> changed = new HashSet<TEntity>(ReferenceEqualityComparer.Instance);

        internal Table(DataContext context) { this.context = context; }

        public void InsertOnSubmit(TEntity entity) { inserts.Add(entity); }

        /// <summary>
        /// An entity that was never read or inserted is queued for deletion anyway, whereas LINQ to
        /// SQL throws InvalidOperationException for an entity not attached to the context.
        /// </summary>
        public void DeleteOnSubmit(TEntity entity) { if (!inserts.Remove(entity)) deletes.Add(entity); }

        public Type ElementType { get { return typeof(TEntity); } }
        public Expression Expression { get { return Expression.Constant(this); } }
        public IQueryProvider Provider { get { return TableQueryProvider.Instance; } }
        public IEnumerator<TEntity> GetEnumerator() { return Read().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        IEnumerable ITable.Rows() { return Read(); }
        IQueryable ITable.Queryable() { return Read().AsQueryable(); }

        private List<TEntity> Read()
        {
            var table = Stored(context.Read());
            var rows = new List<TEntity>();
            foreach (var row in table.Rows)
            {
                object key = KeyOf(row);
                TEntity entity;
                if (!identity.TryGetValue(key, out entity)) entity = Materialize(row, key);
                rows.Add(entity);
            }
            return rows;
        }

        private StoredTable Stored(DatabaseFile file)
        {
            StoredTable table;
            if (!file.Tables.TryGetValue(mapping.Table, out table)) throw new InvalidOperationException("The specified table does not exist. [ " + mapping.Table + " ]");
            mapping.CheckColumns(table);
            return table;
        }

        private TEntity Materialize(Dictionary<string, JsonElement> row, object key)
        {
            var entity = Activator.CreateInstance<TEntity>();
            foreach (var column in mapping.Columns)
            {
                JsonElement value;
                if (row.TryGetValue(column.Name, out value)) EntityMapping.Set(entity, column, value.Deserialize(EntityMapping.TypeOf(column)));
            }
            foreach (var association in mapping.Associations) Defer(entity, association.Key, association.Value);
            Track(entity, key);
            return entity;
        }

        /// <summary>Fills an EntitySet or EntityRef on first use with the rows whose OtherKey equals this row's ThisKey.</summary>
        private void Defer(TEntity entity, FieldInfo storage, AssociationAttribute association)
        {
            bool isSet = storage.FieldType.GetGenericTypeDefinition() == typeof(EntitySet<>);
            var other = context.GetTable(storage.FieldType.GetGenericArguments()[0]);
            Func<IEnumerable> load = () =>
            {
                object thisKey = EntityMapping.Get(entity, association.ThisKey);
                return other.Rows().Cast<object>().Where(o => Equals(EntityMapping.Get(o, association.OtherKey), thisKey)).ToList();
            };
            if (isSet) ((IDeferredSet)storage.GetValue(entity)).Defer(load);
            else storage.SetValue(entity, Activator.CreateInstance(storage.FieldType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { load }, null));
        }

        private void Track(TEntity entity, object key)
        {
            identity[key] = entity;
            var notifying = entity as INotifyPropertyChanging;
            // Only entities that raise PropertyChanging are ever recorded as changed here; LINQ to
            // SQL also detects edits to other entities by comparing them with a copy of their
            // original values.
            if (notifying != null) notifying.PropertyChanging += (sender, e) => changed.Add((TEntity)sender);
        }

        void ITable.Apply(DatabaseFile file)
        {
            if (inserts.Count + deletes.Count + changed.Count == 0) return;
            var table = Stored(file);
            foreach (var entity in deletes)
            {
                object key = EntityMapping.Get(entity, mapping.Key.Name);
                table.Rows.RemoveAll(r => Equals(KeyOf(r), key));
                identity.Remove(key);
                changed.Remove(entity);
            }
            foreach (var entity in changed)
            {
                object key = EntityMapping.Get(entity, mapping.Key.Name);
                int index = table.Rows.FindIndex(r => Equals(KeyOf(r), key));
                if (index >= 0) table.Rows[index] = ToRow(entity);
            }
            foreach (var entity in inserts)
            {
                if (mapping.KeyIsGenerated) EntityMapping.Set(entity, mapping.Key, table.NextId++);
                table.Rows.Add(ToRow(entity));
                Track(entity, EntityMapping.Get(entity, mapping.Key.Name));
            }
            inserts.Clear();
            deletes.Clear();
            changed.Clear();
        }

        private object KeyOf(Dictionary<string, JsonElement> row)
        {
            return row[mapping.Key.Name].Deserialize(EntityMapping.TypeOf(mapping.Key));
        }

        private Dictionary<string, JsonElement> ToRow(TEntity entity)
        {
            return mapping.Columns.ToDictionary(c => c.Name, c => JsonSerializer.SerializeToElement(EntityMapping.Get(entity, c.Name), EntityMapping.TypeOf(c)));
        }
    }

    /// <summary>Runs a query over a table by putting the table's current rows in its place.</summary>
    internal sealed class TableQueryProvider : IQueryProvider
    {
        public static readonly TableQueryProvider Instance = new TableQueryProvider();

        public IQueryable CreateQuery(Expression expression)
        {
            var element = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(TableQuery<>).MakeGenericType(element), expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) { return new TableQuery<TElement>(expression); }
        /// <summary>
        /// Queries run as LINQ to Objects over every row of the table, so operators that LINQ to
        /// SQL cannot translate, and rejects with NotSupportedException, run here without error.
        /// </summary>
        public object Execute(Expression expression) { return Expression.Lambda(new TableRewriter().Visit(expression)).Compile().DynamicInvoke(); }
        public TResult Execute<TResult>(Expression expression) { return (TResult)Execute(expression); }

        private sealed class TableRewriter : ExpressionVisitor
        {
            protected override Expression VisitConstant(ConstantExpression node)
            {
                var table = node.Value as ITable;
                return table == null ? node : Expression.Constant(table.Queryable(), typeof(IQueryable<>).MakeGenericType(node.Type.GetGenericArguments()[0]));
            }
        }
    }

    internal sealed class TableQuery<T> : IOrderedQueryable<T>
    {
        public TableQuery(Expression expression) { Expression = expression; }
        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get; private set; }
        public IQueryProvider Provider { get { return TableQueryProvider.Instance; } }
        public IEnumerator<T> GetEnumerator() { return TableQueryProvider.Instance.Execute<IEnumerable<T>>(Expression).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal interface IDeferredSet
    {
        void Defer(Func<IEnumerable> load);
    }

    /// <summary>The many side of an association; Add and Remove call the entity's attach and detach actions.</summary>
    public sealed class EntitySet<TEntity> : IEnumerable<TEntity>, IDeferredSet where TEntity : class
    {
        private readonly List<TEntity> entities = new List<TEntity>();
        private readonly Action<TEntity> onAdd, onRemove;
        private Func<IEnumerable> load;

        public EntitySet() { }
        public EntitySet(Action<TEntity> onAdd, Action<TEntity> onRemove) { this.onAdd = onAdd; this.onRemove = onRemove; }

        void IDeferredSet.Defer(Func<IEnumerable> load) { this.load = load; }

        private List<TEntity> Loaded()
        {
            if (load != null)
            {
                var pending = load;
                load = null;
                foreach (TEntity entity in pending()) if (!entities.Contains(entity)) entities.Add(entity);
            }
            return entities;
        }

        public void Add(TEntity entity)
        {
            if (Loaded().Contains(entity)) return;
            entities.Add(entity);
            if (onAdd != null) onAdd(entity);
        }

        public bool Remove(TEntity entity)
        {
            if (!Loaded().Remove(entity)) return false;
            if (onRemove != null) onRemove(entity);
            return true;
        }

        public void Assign(IEnumerable<TEntity> entitySource)
        {
            foreach (var entity in Loaded().ToList()) Remove(entity);
            if (entitySource != null) foreach (var entity in entitySource.ToList()) Add(entity);
        }

        public IEnumerator<TEntity> GetEnumerator() { return Loaded().ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The one side of an association, loaded on first read.</summary>
    public struct EntityRef<TEntity> where TEntity : class
    {
        private TEntity entity;
        private Func<IEnumerable> load;

        internal EntityRef(Func<IEnumerable> load) { entity = null; this.load = load; }

        public TEntity Entity
        {
            get
            {
                if (load != null) { entity = load().Cast<TEntity>().FirstOrDefault(); load = null; }
                return entity;
            }
            set { entity = value; load = null; }
        }
    }
}

namespace Microsoft.Phone.Data.Linq
{
    using System;
    using System.Collections.Generic;
    using System.Data.Linq;

    /// <summary>The database's schema version and the columns to add, written by Execute.</summary>
    public sealed class DatabaseSchemaUpdater
    {
        private readonly DataContext context;
        private readonly List<KeyValuePair<string, string>> columns = new List<KeyValuePair<string, string>>();
        private int? version;

        internal DatabaseSchemaUpdater(DataContext context) { this.context = context; }

        public int DatabaseSchemaVersion
        {
            get { return version ?? context.Read().Version; }
            set { version = value; }
        }

        public void AddColumn<T>(string columnName)
        {
            var mapping = EntityMapping.Of(typeof(T));
            if (!mapping.Columns.Exists(c => c.Name == columnName)) throw new ArgumentException("No column " + columnName + " is mapped on " + typeof(T).Name);
            columns.Add(new KeyValuePair<string, string>(mapping.Table, columnName));
        }

        public void Execute()
        {
            var file = context.Read();
            foreach (var column in columns)
                if (!file.Tables[column.Key].Columns.Contains(column.Value)) file.Tables[column.Key].Columns.Add(column.Value);
            if (version.HasValue) file.Version = version.Value;
            context.Write(file);
            columns.Clear();
        }
    }

    public static class Extensions
    {
        public static DatabaseSchemaUpdater CreateDatabaseSchemaUpdater(this DataContext dataContext) { return new DatabaseSchemaUpdater(dataContext); }
    }
}
