// Plain stand-in for the ERP host: rows, tables, filters, contexts, sessions and the
// attributes of Soneta.Business, the features of Soneta.Core and the attachments of
// Soneta.Business.Db. Everything works on the in-memory database of Soneta.Business.App.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.Types;

namespace Soneta.Core
{
    /// <summary>A row's features by name; an unset one reads as empty text, false or an empty date.</summary>
    public class Features : Dictionary<string, object>
    {
        public new object this[string name]
        {
            get => TryGetValue(name, out var v) ? v : null;
            set => base[name] = value;
        }
        public bool GetBool(string name) => this[name] is object v && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        public string GetString(string name) => this[name]?.ToString() ?? "";
        public Date GetDate(string name) => this[name] switch { null => Date.Empty, Date d => d, object v => Date.Parse(v.ToString()) };
    }
}

namespace Soneta.Business.Db
{
    public class Attachment
    {
        public string Name { get; set; }
    }

    /// <summary>A database connection with its transaction; the database is in memory, so it only closes.</summary>
    public class DatabaseConnection : IDisposable
    {
        public void Commit() { }
        public void Dispose() { }
    }
}

namespace Soneta.Business
{
    public abstract class Row
    {
        public int ID { get; set; }
        public Features Features { get; set; } = new Features();
        [JsonIgnore] public Database Database { get; set; }
        /// <summary>The session through which the row was last read.</summary>
        [JsonIgnore] public Session Session { get; set; }
    }

    public interface ISessionable { Session Session { get; } }

    public interface ICommittable
    {
        object OnCommitting(Context cx);
        object OnCommitted(Context cx);
    }

    public abstract class SubTable : IEnumerable
    {
        public SubTable this[FieldCondition condition] => Filter(condition);
        protected abstract SubTable Filter(FieldCondition condition);
        public abstract IEnumerator GetEnumerator();
        public int Count => this.Cast<object>().Count();
        public T[] ToArray<T>() => Enumerable.ToArray(this.Cast<T>());
    }

    /// <summary>Rows of one table, read through a session.</summary>
    public class SubTable<T> : SubTable, IEnumerable<T> where T : Row
    {
        private readonly Func<IEnumerable<T>> rows;
        protected Session Session { get; }
        public SubTable(Session session, Func<IEnumerable<T>> rows) { Session = session; this.rows = rows; }

        public new SubTable<T> this[FieldCondition condition] => (SubTable<T>)Filter(condition);
        protected override SubTable Filter(FieldCondition condition) =>
            new SubTable<T>(Session, () => rows().Where(condition.Matches).ToList());

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            foreach (T row in rows().ToList())
            {
                if (Session != null) row.Session = Session;
                yield return row;
            }
        }
        public override IEnumerator GetEnumerator() => ((IEnumerable<T>)this).GetEnumerator();
    }

    public class Table<T> : SubTable<T> where T : Row
    {
        public Table(Session session, Func<IEnumerable<T>> rows) : base(session, rows) { }
        public T this[int id] => this.FirstOrDefault(r => r.ID == id);
    }

    /// <summary>A key that gives one row for a unique value, or null.</summary>
    public class UniqueKey<T> : SubTable<T> where T : Row
    {
        private readonly Func<T, string> key;
        public UniqueKey(Session session, Func<IEnumerable<T>> rows, Func<T, string> key) : base(session, () => rows().OrderBy(key)) { this.key = key; }
        public T this[string value] => this.FirstOrDefault(r => key(r) == value);
    }

    /// <summary>A key that gives the rows with one value.</summary>
    public class Key<T, K> : SubTable<T> where T : Row
    {
        private readonly Func<T, K> key;
        public Key(Session session, Func<IEnumerable<T>> rows, Func<T, K> key) : base(session, rows) { this.key = key; }
        public SubTable<T> this[K value] => new SubTable<T>(Session, () => this.Where(r => Equals(key(r), value)).ToList());
    }

    /// <summary>A filter on a field path such as "Features.X"; a text value is read as the field's type.</summary>
    public abstract class FieldCondition
    {
        private readonly string field;
        protected readonly object value;
        protected FieldCondition(string field, object value) { this.field = field; this.value = value; }
        protected abstract bool Test(object fieldValue, object expected);

        internal bool Matches(object row)
        {
            object v = row;
            foreach (string part in field.Split('.'))
                v = v is Features f ? f[part] : v?.GetType().GetProperty(part)?.GetValue(v);
            object expected = value;
            if (v == null) v = expected is string ? "" : expected is null ? null : Activator.CreateInstance(expected.GetType());
            else if (expected != null && v.GetType() != expected.GetType())
            {
                if (expected is string s) expected = ReadAs(s, v.GetType());
                else v = ReadAs(v.ToString(), expected.GetType());
            }
            return Test(v, expected);
        }

        private static object ReadAs(string text, Type type) =>
            type == typeof(Date) ? Date.Parse(text)
            : type == typeof(Guid) ? Guid.Parse(text)
            : type.IsEnum ? Enum.Parse(type, text)
            : type == typeof(string) ? text
            : type.IsPrimitive || type == typeof(decimal) ? Convert.ChangeType(text, type, CultureInfo.InvariantCulture)
            : (object)text;

        public class Equal : FieldCondition
        {
            public Equal(string field, object value) : base(field, value) { }
            protected override bool Test(object fieldValue, object expected) => Equals(fieldValue, expected);
        }

        public class GreaterEqual : FieldCondition
        {
            public GreaterEqual(string field, object value) : base(field, value) { }
            protected override bool Test(object fieldValue, object expected) => ((IComparable)fieldValue).CompareTo(expected) >= 0;
        }

        /// <summary>SQL-like match: % stands for any text.</summary>
        public class Like : FieldCondition
        {
            public Like(string field, string pattern) : base(field, pattern) { }
            protected override bool Test(object fieldValue, object expected) =>
                Regex.IsMatch(fieldValue?.ToString() ?? "", "^" + Regex.Escape((string)expected).Replace("%", ".*") + "$", RegexOptions.IgnoreCase);
        }
    }

    /// <summary>What an action or form works on: a session and objects by their type.</summary>
    public class Context
    {
        private readonly Dictionary<Type, object> items = new Dictionary<Type, object>();
        private Context(Session session) { Session = session; }
        public static Context Empty { get; } = new Context(null);
        public Session Session { get; }

        public Context Clone(Session session)
        {
            var cx = new Context(session);
            foreach (var item in items) cx.items[item.Key] = item.Value;
            return cx;
        }
        public void Set(object value) { if (value != null) items[value.GetType()] = value; }
        public bool Contains(Type type) => items.ContainsKey(type);
        public object this[Type type] => items[type];
        public bool Get<T>(out T value)
        {
            bool found = items.TryGetValue(typeof(T), out var v);
            value = found ? (T)v : default;
            return found;
        }
    }

    public class ContextBase
    {
        public ContextBase(Context context) { Context = context; }
        public Context Context { get; }
        public Session Session => Context.Session;
        /// <summary>Tells the screen to refresh; there is no screen here.</summary>
        protected void OnChanged() { }
    }

    [Flags]
    public enum ActionMode { ReadOnlySession = 1, SingleSession = 2, ConfirmSave = 4, OnlyForm = 8, Progress = 16 }
    public enum ActionIcon { REFRESH, TWO_PAPERS_TEAL, DOCUMENT, ACCEPT }
    public enum ActionTarget { Menu, ToolbarWithText }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string name) { Name = name; }
        public string Name { get; }
        public ActionMode Mode { get; set; }
        public ActionIcon Icon { get; set; }
        public ActionTarget Target { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttribute : Attribute { }

    /// <summary>Registers a worker for the table or row type whose list or form offers its actions.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class WorkerAttribute : Attribute
    {
        public WorkerAttribute(Type workerType, Type dataType) { WorkerType = workerType; DataType = dataType; }
        public Type WorkerType { get; }
        public Type DataType { get; }
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void CommitUI();
    }

    /// <summary>Changes go straight to the database, so a transaction only closes.</summary>
    internal class Transaction : ITransaction
    {
        public void Commit() { }
        /// <summary>
        /// Commit does nothing here, so edits stay even if it is never called, unlike Soneta, where
        /// disposing an edit transaction without Commit discards its changes.
        /// </summary>
        public void CommitUI() { }
        public void Dispose() { }
    }

    public class Session : IServiceProvider, IDisposable
    {
        internal Session(Login login, string name) { Login = login; Name = name; }
        public Login Login { get; }
        public string Name { get; }
        public ITransaction Logout(bool editMode) => new Transaction();
        /// <summary>Writes the database back to the file it came from.</summary>
        public void Save() => Login.Database.Save();
        /// <summary>Tells the screen that data changed; there is no screen here.</summary>
        public void InvokeChanged() { }
        /// <summary>
        /// Only IReportService is served, and every other service type gives null, while a Soneta
        /// session provides many services.
        /// </summary>
        public object GetService(Type serviceType) => serviceType == typeof(IReportService) ? new ReportService() : null;
        public void Dispose() { }
    }

    /// <summary>The ERP's log window; here it writes to standard error.</summary>
    public class Log
    {
        private readonly string name;
        public Log(string name, bool open) { this.name = name; }
        public void WriteLine(string text) => Console.Error.WriteLine($"{name} {text}");
    }

    public interface IStorageContext { string Name { get; } }

    public interface IStorageProvider
    {
        IEnumerable<IStorageContext> GetContexts(bool all);
        Stream GetStreamWriter(string path, IStorageContext context);
        Stream GetStreamReader(string path);
    }

    public enum FileStorageMode { Normal, Encrypted }

    public static class FileStorageProvider
    {
        public static FileStorageMode Mode { get; set; }
    }

    /// <summary>The ERP's file storage; files are kept as text in the database.</summary>
    internal class StorageProvider : IStorageProvider
    {
        private class StorageContext : IStorageContext { public string Name { get; set; } }

        private class WriteStream : MemoryStream
        {
            private readonly Action<byte[]> written;
            public WriteStream(Action<byte[]> written) { this.written = written; }
            protected override void Dispose(bool disposing)
            {
                if (disposing) written(ToArray());
                base.Dispose(disposing);
            }
        }

        private readonly Login login;
        public StorageProvider(Login login) { this.login = login; }

        public IEnumerable<IStorageContext> GetContexts(bool all) =>
            new[] { new StorageContext { Name = "Wszyscy operatorzy" }, new StorageContext { Name = login.Operator.Name } };

        public Stream GetStreamWriter(string path, IStorageContext context) =>
            new WriteStream(bytes => login.Database.Pliki[path] = System.Text.Encoding.UTF8.GetString(bytes));

        public Stream GetStreamReader(string path) =>
            login.Database.Pliki.TryGetValue(path, out var text)
                ? new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text))
                : throw new FileNotFoundException(path);
    }
}
