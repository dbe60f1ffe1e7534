/*
 * Keeps the add-in's connection and mail settings as properties that read and write attributes in
 * the Soneta configuration tree, under the node named by prefix and its child named by subNode,
 * and builds the editable list of e-mail addresses shown in the settings form. Every property
 * getter calls the static GetValue, which falls back to the given default when a node or attribute
 * is missing, and every setter calls SetValue, which commits its own transaction. The address list
 * lives in the context as an ArrayListListaMaili. The InitContext handler loads it once through
 * JsonAdresMail, CreateView displays it, and the Action handler edits it and saves deletions back
 * through JsonAdresMail.
 */
using PriveTec.ZK.StronaInternetowa.Mail;
using PriveTec.ZK.StronaInternetowa.Mail.View;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Config;
using Soneta.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using PriveTec.ZK.StronaInternetowa._licence;

namespace PriveTec.ZK.StronaInternetowa.Model
{
    public class ConnectionSettings : ContextBase
    {
        /// <summary>
        /// Name of the top-level configuration node. GetValue looks it up under the root, and
        /// SetValue creates it as a System node if it is absent.
        /// </summary>
        public const string prefix = "Pridarex";
        /// <summary>
        /// Child node of prefix that holds every attribute of this class; SetValue creates it as a
        /// Normal node on the first write.
        /// </summary>
        public const string subNode = "ZKWeb";

        /// <summary>
        /// Taken from the ProductVersion of the running assembly's file at each read; nothing is
        /// stored in configuration.
        /// </summary>
        public string Version { get => "v. " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion; }
        public bool WyswietlDodatkoweInformacjeOBledach { get => GetValue<bool>("WyswietlDodatkoweInformacjeOBledach", false); set => SetValue("WyswietlDodatkoweInformacjeOBledach", value, AttributeType.Boolean); }
        public string AdresStronyInternetowej { get => GetValue<string>("AdresStronyInternetowej", string.Empty); set => SetValue("AdresStronyInternetowej", value, AttributeType.String); }
        public string AccessToken { get => GetValue<string>("AccessToken", string.Empty); set => SetValue("AccessToken", value, AttributeType.String); }

        public string FTPAddress { get => GetValue<string>("FTPAddress", string.Empty); set => SetValue("FTPAddress", value, AttributeType.String); }
        public string FTPLogin { get => GetValue<string>("FTPLogin", string.Empty); set => SetValue("FTPLogin", value, AttributeType.String); }
        public string FTPPassword { get => GetValue<string>("FTPPassword", string.Empty); set => SetValue("FTPPassword", value, AttributeType.String); }

        /// <summary>
        /// The stored key differs from the property name, so renaming the key would leave values
        /// saved earlier unread.
        /// </summary>
        public bool UpdateSettlementsAfterInvoiceUpload { get => GetValue<bool>("UpdateSettlementsInvoiceUpload", false); set => SetValue("UpdateSettlementsInvoiceUpload", value, AttributeType.Boolean); }

        public bool UpdateSettlementsAfterClientVerify { get => GetValue<bool>("UpdateSettlementsClientVerify", false); set => SetValue("UpdateSettlementsClientVerify", value, AttributeType.Boolean); }

        public bool UpdateInvoicesAfterGenerate { get => GetValue<bool>("UpdateInvoicesAfterGenerate", false); set => SetValue("UpdateInvoicesAfterGenerate", value, AttributeType.Boolean); }

        public Percent SrednieZuzycieLimitProcent { get => GetValue<Percent>("SrednieZuzycieLimitProcent", Percent.Zero); set => SetValue("SrednieZuzycieLimitProcent", value, AttributeType.Percent); }

        /// <summary>
        /// Stored under the key "FilePathName", not the property name, so values saved earlier are
        /// found only under that key.
        /// </summary>
        public string FileNamePath { get => GetValue<string>("FilePathName", string.Empty); set => SetValue("FilePathName", value, AttributeType.String); }
        public string EmailLogin { get => GetValue<string>("EmailLogin", string.Empty); set => SetValue("EmailLogin", value, AttributeType.String); }
        public string EmailPassword { get => GetValue<string>("EmailPassword", string.Empty); set => SetValue("EmailPassword", value, AttributeType.String); }
        public string EmailServer { get => GetValue<string>("EmailServer", string.Empty); set => SetValue("EmailServer", value, AttributeType.String); }
        /// <summary>
        /// Reads as 0 until a port is saved.
        /// </summary>
        public int EmailPort { get => GetValue<int>("EmailPort", 0); set => SetValue("EmailPort", value, AttributeType.Int); }
        public bool EmailSSL { get => GetValue<bool>("EmailSSL", false); set => SetValue("EmailSSL", value, AttributeType.Boolean); }
        /// <summary>
        /// Saved with AttributeType.String as one text, the addresses joined by ';', and split again
        /// when read.
        /// </summary>
        public string[] EmailList { get => GetValue<string>("EmailList", string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries); set => SetValue("EmailList", string.Join(";", value), AttributeType.String); }

        /// <summary>
        /// Created on the first ListaMaili read and reused afterwards, so the event handlers are
        /// attached only once per instance.
        /// </summary>
        private ViewInfo cacheViewInfoListaMaili = null;

        /// <summary>
        /// Reads a feature flag of the logged-in operator; no configuration value is involved.
        /// </summary>
        public bool IsVisible { get => Session.Login.Operator.Features.GetBool("TorvavexBokStrona"); }

        #region Funkcje
        /// <summary>
        /// Delegates to a MailClient built on this session and hands its result to the UI
        /// unchanged.
        /// </summary>
        public object SendTestMessageConnectionSettings() =>
            new MailClient(this.Session).SendLogMessage();
        #endregion

        #region Ustawienia
        public enum ErpAdresMail { AdresMail }

        public ConnectionSettings(Context cx) : base(cx)
        {
            // Runs on every construction, before any property can be read; if it throws, no
            // settings object is created.
            LicenceChecker.Check(cx);
        }

        public ViewInfo ListaMaili => CreateViewInfoMaile();

        public ViewInfo CreateViewInfoMaile()
        {
            // Lazy set-up: the ViewInfo and its three handlers are created only on the first call,
            // and later calls return the same object.
            if (this.cacheViewInfoListaMaili == null)
            {
                this.cacheViewInfoListaMaili = new ViewInfo();
                this.cacheViewInfoListaMaili.InitContext
                  += new ContextEventHandler(this.ViewInfo_InitContextListaMaili);
                this.cacheViewInfoListaMaili.CreateView
                  += new CreateViewEventHandler(this.ViewInfo_CreateViewListaMaili);
                this.cacheViewInfoListaMaili.Action
                  += new EventHandler<ActionEventArgs>(this.ViewInfo_ActionListaMaili);
                // Offers one kind of new row, an AdresMail, labelled "Adres email".
                this.cacheViewInfoListaMaili.NewRows = new NewRowAttribute[]
                {
          new NewRowAttribute("Adres email", typeof (AdresMail))
                };
            }
            return this.cacheViewInfoListaMaili;
        }

        private void ViewInfo_InitContextListaMaili(
          object sender,
          ContextEventArgs args)
        {
            // A list already in the context is kept, so edits made while the form is open are not
            // replaced by a fresh read.
            if (ConnectionSettings.GetListFromContextListMail(args.Context) != null)
                return;
            // NewlistListaMaili may return a MessageBoxInformation on error; its message is then
            // raised, so null never reaches the context and the view.
            object lista = this.NewlistListaMaili();
            args.Context.Set(lista as ArrayListListaMaili ?? throw new Exception(((MessageBoxInformation)lista).Caption));
        }

        private void ViewInfo_CreateViewListaMaili(
        object sender,
        CreateViewEventArgs args)
        {
            ArrayListListaMaili list = ConnectionSettings.GetListFromContextListMail(
            args.Context) as ArrayListListaMaili;
            // The data source is an array copied from the list at this moment, not the list
            // itself.
            args.DataSource = list.ToArray();
        }

        private void ViewInfo_ActionListaMaili(
          object sender,
          ActionEventArgs args)
        {
            ArrayListListaMaili list = ConnectionSettings.GetListFromContextListMail(
              args.Context) as ArrayListListaMaili;
            // A delete removes the focused address, puts the list back into the context and saves
            // the whole list at once.
            if (args.Action == ActionEventArgs.Actions.Delete)
            {
                list.Remove(args.FocusedData as AdresMail);
                args.Context.Set(list);
                this.SaveArrayListToXML();
            }
            // After a delete, and for any action other than New, the handler ends here.
            if (args.Action != ActionEventArgs.Actions.New)
                return;
            // New adds an address with empty Mail and focuses it; this handler does not save it.
            AdresMail o = new AdresMail(args.Context.Session)
            {
                Mail = ""
            };
            list.Add(o);
            args.FocusedData = o;
        }

        public static string SaveToXmlStaticAdresyEmail(Context cx)
        {
            // With no list in the context the lookup returns null, and the foreach in
            // _SaveArrayListToXML then throws.
            ArrayListListaMaili list = (ArrayListListaMaili)ConnectionSettings.GetListFromContextListMail(cx);
            return ConnectionSettings._SaveArrayListToXML(cx.Session, list);
        }

        private static string _SaveArrayListToXML(Session session, ArrayList ArrayList)
        {
            List<AdresMail> ListaAdresow = new List<AdresMail>();
            // Copies only the Mail text into fresh AdresMail objects bound to the given session;
            // an item that is not an AdresMail makes the foreach cast throw.
            foreach (AdresMail Mail in ArrayList)
                ListaAdresow.Add(new AdresMail(session)
                {
                    Mail = Mail.Mail
                });
            
            // Returns whatever string JsonAdresMail produces for the saved list.
            return JsonAdresMail.SaveListAdresMail(ListaAdresow, session);
        }

        public void SaveArrayListToXML() =>
          ConnectionSettings._SaveArrayListToXML(this.Session, (ArrayListListaMaili)ConnectionSettings.GetListFromContextListMail(this.Context));

        public static object GetListFromContextListMail(Context cx)
        {
            // The list is keyed in the context by the ArrayListListaMaili type.
            if (cx.Contains(typeof(ArrayListListaMaili)))
            {
                object o = cx[typeof(ArrayListListaMaili)];
                Type type = o.GetType();
                // A plain ArrayList under that key is copied into a new ArrayListListaMaili. The
                // copy is not stored back, so the context still holds the plain ArrayList.
                if (type == typeof(ArrayList))
                {
                    ArrayListListaMaili list = new ArrayListListaMaili();
                    foreach (object item in (ArrayList)o)
                        list.Add(item);
                    return list;
                }
                return (ArrayListListaMaili)cx[typeof(ArrayListListaMaili)];
            }
            return null;
        }

        private object NewlistListaMaili()
        {
            ArrayListListaMaili arrayListListaMaili = new ArrayListListaMaili();
            // This read is outside the try, so a failure here propagates instead of becoming a
            // MessageBoxInformation.
            List<AdresMail> Adresy = JsonAdresMail.GetListAdresMail(this.Session);

            try
            {
                foreach (AdresMail Mail in Adresy)
                    arrayListListaMaili.Add(Mail);
            }
            catch (Exception ex)
            {
                // Returns a message object instead of a list; the InitContext handler turns its
                // Caption back into an exception.
                return new MessageBoxInformation(ex.Message);
            }
            return arrayListListaMaili;
        }

        #endregion

        #region STATIC

        private void SetValue<T>(String name, T value, AttributeType type)
        {
            SetValue<T>(Session, name, value, type);
        }

        private T GetValue<T>(String name, T def)
        {
            return GetValue<T>(Session, name, def);
        }

        public static void SetValue<T>(Session session, String name, T value, AttributeType type)
        {
            // Each write runs in its own transaction and commits at once, so setting several
            // properties means several commits.
            using (ITransaction t = session.Logout(true))
            {
                CfgManager C = new CfgManager(session);
                // Missing nodes are created on the fly: the top node as System and its child as
                // Normal.
                CfgNode pridarex = C.Root.FindSubNode(prefix, false) ?? C.Root.AddNode(prefix, CfgNodeType.System);
                CfgNode skw = pridarex.FindSubNode(subNode, false) ?? pridarex.AddNode(subNode, CfgNodeType.Normal);
                CfgAttribute a = skw.FindAttribute(name, false);
                // A new attribute gets the given AttributeType; an existing attribute keeps its
                // type and only its value changes.
                if (a == null) skw.AddAttribute(name, type, value);
                else a.Value = value;
                t.CommitUI();
            }
        }

        /// <summary>
        /// Read-only walk: a missing node or attribute, or a null value, yields def, and nothing is
        /// created.
        /// </summary>
        public static T GetValue<T>(Session session, String name, T def)
        {
            CfgManager C = new CfgManager(session);
            CfgNode pridarex = C.Root.FindSubNode(prefix, false);
            if (pridarex == null) return def;
            CfgNode skw = pridarex.FindSubNode(subNode, false);
            if (skw == null) return def;
            CfgAttribute a = skw.FindAttribute(name, false);
            if (a == null) return def;
            if (a.Value == null) return def;
            // Direct cast of the stored value; it throws when the stored type does not match T,
            // for example a string stored under a key read as bool.
            return (T)a.Value;
        }
        #endregion
    }
}
