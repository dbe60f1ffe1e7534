/*
 * Exposes the add-in's stored connection settings as typed, read-only properties over a business
 * session. Each property passes a key from ConfPropName and a default to
 * ConnectionSettings.GetValue. Nothing is cached, so every read goes back to the settings store.
 * Missing values fall back to empty strings, false, 0 or Percent.Zero, except the three update
 * flags, which default to true.
 */
using PriveTec.ZK.StronaInternetowa.Model;
using PriveTec.ZK.StronaInternetowa.Tools;
using Soneta.Business;
using Soneta.Core;
using Soneta.Tools;
using Soneta.Types;

namespace PriveTec.ZK.StronaInternetowa.Config {
    public class EnovaConfig {
        Session Session { get; }
        public EnovaConfig(Session session) {
            Session = session;
        }

        public bool WyswietlDodatkoweInformacjeOBledach => (ConnectionSettings.GetValue<bool>(Session, ConfPropName.WyswietlDodatkoweInformacjeOBledach, false));
        public string AdresStronyInternetowej => ConnectionSettings.GetValue(Session, ConfPropName.AdresStronyInternetowej, string.Empty);
        public string AccessToken => ConnectionSettings.GetValue(Session, ConfPropName.AccessToken, string.Empty);
        public string FTPAddress => ConnectionSettings.GetValue(Session, ConfPropName.FTPAddress, string.Empty);
        public string FTPLogin => ConnectionSettings.GetValue(Session, ConfPropName.FTPLogin, string.Empty);
        public string FTPPassword => ConnectionSettings.GetValue(Session, ConfPropName.FTPPassword, string.Empty);
        /// <summary>
        /// Defaults to true, like the two flags below, so an unset flag reads as enabled.
        /// </summary>
        public bool UpdateSettlementsAfterInvoiceUpload => ConnectionSettings.GetValue(Session, ConfPropName.UpdateSettlementsAfterInvoiceUpload, true);

        public bool UpdateSettlementsAfterClientVerify => ConnectionSettings.GetValue(Session, ConfPropName.UpdateSettlementsAfterClientVerify, true);
        public bool UpdateInvoicesAfterGenerate => ConnectionSettings.GetValue(Session, ConfPropName.UpdateInvoicesAfterGenerate, true);
        /// <summary>
        /// Falls back to Percent.Zero when no limit has been stored.
        /// </summary>
        public Percent SrednieZuzycieLimitProcent => ConnectionSettings.GetValue(Session, ConfPropName.SrednieZuzycieLimitProcent, Percent.Zero);
        public string FilePathName => ConnectionSettings.GetValue<string>(Session, ConfPropName.FilePathName, string.Empty);
        public string EmailLogin => ConnectionSettings.GetValue<string>(Session, ConfPropName.EmailLogin, string.Empty);
        public string EmailPassword => ConnectionSettings.GetValue<string>(Session, ConfPropName.EmailPassword, string.Empty);
        public string EmailServer => ConnectionSettings.GetValue<string>(Session, ConfPropName.EmailServer, string.Empty);
        /// <summary>
        /// An unset port reads as 0, and MailClient passes that value unchanged to SmtpClient.
        /// </summary>
        public int EmailPort => ConnectionSettings.GetValue<int>(Session, ConfPropName.EmailPort, 0);
        public bool EmailSSL => ConnectionSettings.GetValue<bool>(Session, ConfPropName.EmailSSL, false);
    }
    /// <summary>
    /// Holds the keys under which each setting is stored. Changing a string here leaves values
    /// saved under the old key unreachable.
    /// </summary>
    internal static class ConfPropName {
        public const string WyswietlDodatkoweInformacjeOBledach = "WyswietlDodatkoweInformacjeOBledach";
        public const string AdresStronyInternetowej = "AdresStronyInternetowej";
        public const string AccessToken = "AccessToken";
        public const string FTPLogin = "FTPLogin";
        public const string FTPAddress = "FTPAddress";
        public const string FTPPassword = "FTPPassword";
        /// <summary>
        /// This key and the next omit the word After, unlike their constant names, so saved values
        /// are found under UpdateSettlementsInvoiceUpload and UpdateSettlementsClientVerify.
        /// </summary>
        public const string UpdateSettlementsAfterInvoiceUpload = "UpdateSettlementsInvoiceUpload";
        public const string UpdateSettlementsAfterClientVerify = "UpdateSettlementsClientVerify";
        public const string UpdateInvoicesAfterGenerate = "UpdateInvoicesAfterGenerate";
        public const string SrednieZuzycieLimitProcent = "SrednieZuzycieLimitProcent";
        public const string FilePathName = "FilePathName";
        public const string EmailServer = "EmailServer";
        public const string EmailPort = "EmailPort";
        public const string EmailLogin = "EmailLogin";
        public const string EmailPassword = "EmailPassword";
        public const string EmailSSL = "EmailSSL";
        public const string EmailList = "EmailList";
    }
}
