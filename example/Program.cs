// The start: loads a data file into the ERP stand-in, logs in as its operator and does what the
// ERP does for one action of the add-on (Worker.Method) or for its settings page (ConnectionSettings).
// dotnet run --project example -- DATA.json ACTION [--kontrahent=K1,K2] [--no] [Name=Value] [Name()]
//   [ListaMaili+=ADDRESS] [ListaMaili-=ADDRESS]
using System.Collections;
using System.Globalization;
using System.Reflection;
using Infotelecom.Billing;
using PriveTec.ZK.StronaInternetowa.Mail.View;
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.UI;
using Soneta.CRM;
using Soneta.Handel;

// Exit codes: 2 for usage, 1 for an action that isn't offered or for any error, 0 for success.
if (args.Length < 2)
{
    Console.WriteLine("usage: example DATA.json (Worker.Method | ConnectionSettings) [--kontrahent=K1,K2] [--no] [Name=Value] [Name()] [ListaMaili+=ADDRESS] [ListaMaili-=ADDRESS]");
    return 2;
}
var rest = args.Skip(2).ToList();
// Remove drops the first "--no" and reports whether it was there, so no later stage sees it;
// answerNo makes Show skip every question's yes-handler.
bool answerNo = rest.Remove("--no");
try
{
    var database = Database.Load(args[0]);
    // Login() with no name takes the first operator of the data file, and throws if there is none.
    var session = database.Login().CreateSession(false, false);
    // Context.Empty holds no objects, so the clone only binds the session.
    var cx = Context.Empty.Clone(session);
    // Only the first --kontrahent= argument is used; a second one stays in rest and is printed as
    // ignored at the end.
    string selection = rest.FirstOrDefault(a => a.StartsWith("--kontrahent="));
    if (selection != null)
    {
        rest.Remove(selection);
        // The codes are split on commas, so "--kontrahent=K1,K2" gives two contractors; an unknown
        // code throws and ends the run with code 1.
        var kontrahenci = selection.Substring("--kontrahent=".Length).Split(',')
            .Select(kod => session.GetCRM().Kontrahenci.WgKodu[kod] ?? throw new Exception("Nie ma kontrahenta " + kod)).ToArray();
        // Context keys objects by their runtime type, so the first contractor goes under
        // Kontrahent and the whole array under Kontrahent[].
        cx.Set(kontrahenci[0]);
        cx.Set(kontrahenci);
    }

    if (args[1] == "ConnectionSettings")
    {
        var page = new ConnectionSettings(cx);
        // A hidden page ends the run before any argument is applied or anything is saved.
        if (!page.IsVisible) return NotOffered();
        // This is checked before ApplyAll because ApplyAll removes the ListaMaili arguments from
        // rest.
        bool mails = rest.Any(a => a.StartsWith("ListaMaili"));
        ApplyAll(page);
        // DeclaredOnly leaves out inherited properties such as ContextBase's Context and Session;
        // grids (ViewInfo) are skipped here, and the mail grid is printed below.
        foreach (var p in typeof(ConnectionSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(p => p.PropertyType != typeof(ViewInfo)))
            Console.WriteLine($"{p.Name} = {Text(p.GetValue(page))}");
        if (mails)
            foreach (var row in (IEnumerable)page.ListaMaili.OnCreateView(cx)) Console.WriteLine($"ListaMaili: {row}");
    }
    else
    {
        string[] name = args[1].Split('.');
        // The worker is matched by its short type name among the assembly-level registrations of
        // the add-on's assembly.
        var registration = typeof(ConnectionSettings).Assembly.GetCustomAttributes<WorkerAttribute>().FirstOrDefault(w => w.WorkerType.Name == name[0])
            ?? throw new Exception($"Dodatek nie rejestruje workera {name[0]}");
        var action = name.Length == 2 ? registration.WorkerType.GetMethod(name[1]) : null;
        // A name without a method part, an unknown method, or a method without [Action] all end
        // here.
        if (action?.GetCustomAttribute<ActionAttribute>() == null) throw new Exception($"{args[1]} nie jest akcją");
        // The worker is built with the context; for DeactivateUsersWorker this runs the licence
        // check, so an unlicensed database fails at this point.
        object worker = Activator.CreateInstance(registration.WorkerType, cx);
        // Only [Context] properties are filled: a Context, the Session, or an object stored in cx
        // under exactly that type; the others stay null.
        foreach (var p in registration.WorkerType.GetProperties().Where(p => p.GetCustomAttribute<ContextAttribute>() != null))
            if (p.PropertyType == typeof(Context)) p.SetValue(worker, cx);
            else if (p.PropertyType == typeof(Session)) p.SetValue(worker, session);
            else if (cx.Contains(p.PropertyType)) p.SetValue(worker, cx[p.PropertyType]);
        // The visibility method is found by name, e.g. DeactivateUsers looks for
        // IsVisibleDeactivateUsers; without that method the action is always offered.
        var visible = registration.WorkerType.GetMethod("IsVisible" + action.Name);
        if (visible != null && !(bool)visible.Invoke(worker, null)) return NotOffered();
        Show(action.Invoke(worker, null));
    }
    // The data file is written only after success; a hidden action or an error returns before
    // this.
    session.Save();
    // Leftover arguments are only reported, and the exit code stays 0.
    foreach (var arg in rest) Console.WriteLine("ignored: " + arg);
    return 0;

    int NotOffered()
    {
        Console.WriteLine($"{args[1]}: akcja nie jest dostępna dla operatora {session.Login.Operator.Name}");
        return 1;
    }

    // What the ERP does with an action's result: shows a form, a message or a question.
    void Show(object result)
    {
        // Order matters: a message box with a YesHandler is a question and must match before the
        // plain message case.
        switch (result)
        {
            case QueryContextInformation query:
                // The form is built with the same context, the arguments that name its members are
                // applied, and then the accept handler's result is shown in turn, so forms and
                // questions can chain.
                object form = Activator.CreateInstance(query.ParamsType, cx);
                ApplyAll(form);
                Show(query.AcceptHandler(form));
                break;
            case MessageBoxInformation { YesHandler: not null } question:
                Console.WriteLine("? " + question.Text);
                // By default every question is answered yes; with --no the question is printed and
                // nothing runs.
                if (!answerNo) Show(question.YesHandler());
                break;
            case MessageBoxInformation message:
                Console.WriteLine($"{message.Caption}: {message.Text}");
                break;
            case null:
                break;
            default:
                Console.WriteLine(result);
                break;
        }
    }

    // Applies, in their order, the arguments that name a member of the page or form.
    void ApplyAll(object target)
    {
        // The loop runs over a copy because it removes from rest; an argument used by one page or
        // form is not seen by a later one.
        foreach (string arg in rest.ToList())
        {
            // The member is the text before the first =, +, -, ( or ., e.g. "Filtr.Kod=K1" gives
            // "Filtr" and "ListaMaili+=x" gives "ListaMaili".
            string member = arg.Split('=', '+', '-', '(', '.')[0];
            if (target.GetType().GetMember(member).Length == 0) continue;
            rest.Remove(arg);
            // "Name()" calls a parameterless method and shows its result. For the mail grid,
            // arg[10] is the character after the 10 letters of "ListaMaili", and Substring(12)
            // skips "ListaMaili+=".
            if (arg.EndsWith("()")) Show(target.GetType().GetMethod(member, Type.EmptyTypes).Invoke(target, null));
            else if (arg.StartsWith("ListaMaili+=") || arg.StartsWith("ListaMaili-=")) EditMail((ConnectionSettings)target, arg[10] == '+', arg.Substring(12));
            else
            {
                // A dotted path is walked: every part but the last is read, and the last is set.
                // For "A.B=5", target.A is read and its B is set to "5" read as B's type; a null A
                // throws.
                string[] path = arg.Substring(0, arg.IndexOf('=')).Split('.');
                object owner = target;
                foreach (string part in path.SkipLast(1)) owner = owner.GetType().GetProperty(part).GetValue(owner);
                var property = owner.GetType().GetProperty(path[^1]);
                property.SetValue(owner, Read(arg.Substring(arg.IndexOf('=') + 1), property.PropertyType, owner, property.Name));
            }
        }
    }

    // Adds or deletes a row of the mail grid the way the ERP does: the grid's events, then the row's commit.
    void EditMail(ConnectionSettings page, bool add, string address)
    {
        var grid = page.ListaMaili;
        // The grid gets its context before any action, as in the ERP.
        grid.OnInitContext(cx);
        if (add)
        {
            var row = (AdresMail)grid.OnAction(cx, ActionEventArgs.Actions.New, null);
            row.Mail = address;
            // The new row is committed only through OnCommitting, and whatever it returns, such as
            // a message, is shown.
            Show(row.OnCommitting(cx));
        }
        else
        {
            // The first row with exactly this address is deleted; if none matches, the run ends
            // with an error.
            var row = ((IEnumerable)grid.OnCreateView(cx)).Cast<AdresMail>().FirstOrDefault(a => a.Mail == address)
                ?? throw new Exception($"Nie ma adresu {address} na liście");
            grid.OnAction(cx, ActionEventArgs.Actions.Delete, row);
        }
    }

    // Reads a text as the property's type; a row is picked by its code, e-mail or shown text.
    object Read(string text, Type type, object owner, string property)
    {
        if (type == typeof(string)) return text;
        if (type.IsArray)
        {
            // Each comma-separated item is read as the element type, then copied into a typed
            // array, e.g. "K1,K2" for Kontrahent[] gives two rows.
            var items = text.Split(',').Select(t => Read(t, type.GetElementType(), owner, property)).ToArray();
            var array = Array.CreateInstance(type.GetElementType(), items.Length);
            Array.Copy(items, array, items.Length);
            return array;
        }
        if (type.IsEnum) return Enum.Parse(type, text);
        // The culture-aware Parse is tried first, with the invariant culture, so "1.5" reads as
        // one and a half whatever the machine's culture.
        if (type.GetMethod("Parse", new[] { typeof(string), typeof(IFormatProvider) }) is MethodInfo parseWith)
            return parseWith.Invoke(null, new object[] { text, CultureInfo.InvariantCulture });
        if (type.GetMethod("Parse", new[] { typeof(string) }) is MethodInfo parse) return parse.Invoke(null, new object[] { text });
        // Any other type is a row. Candidates are the owner's GetList<Property>() first, then the
        // owner's other plain properties, then every property of the CRM, Handel and Billing
        // modules; all of these getters run.
        var sources = new List<object> { owner.GetType().GetMethod("GetList" + property)?.Invoke(owner, null) };
        sources.AddRange(owner.GetType().GetProperties().Where(p => p.Name != property && p.GetIndexParameters().Length == 0).Select(p => p.GetValue(owner)));
        foreach (object module in new object[] { session.GetCRM(), session.GetHandel(), session.GetBilling() })
            sources.AddRange(module.GetType().GetProperties().Select(p => p.GetValue(module)));
        // Text is skipped because a string is itself enumerable. The first row of the right type
        // wins if its ToString, or one of its string properties named Kod… or Email, equals the
        // text exactly.
        return sources.OfType<IEnumerable>().Where(s => s is not string).SelectMany(s => s.Cast<object>()).FirstOrDefault(row => type.IsInstanceOfType(row) &&
                (row.ToString() == text || row.GetType().GetProperties().Any(p => p.PropertyType == typeof(string) && (p.Name.StartsWith("Kod") || p.Name == "Email") && (string)p.GetValue(row) == text)))
            ?? throw new Exception($"Nie znaleziono {text} dla {property}");
    }
}
catch (Exception e)
{
    while (e is TargetInvocationException or AggregateException && e.InnerException != null) e = e.InnerException;
    // Reflection and task wrappers were unwrapped above, so the message is the one the failing
    // code threw.
    Console.WriteLine("error: " + e.Message);
    return 1;
}

// A string array prints as a comma-separated list, and null prints as an empty value.
static string Text(object value) => value is string[] list ? string.Join(", ", list) : value?.ToString();
