/*
 * Checks the rules and error paths under the jobs, calling the add-on's classes directly or going
 * through erp.Run. It covers the licence gate, stored setting keys and defaults, mail list checks,
 * portal links during verify and refresh, and invoice print filters. It also covers a rejected
 * portal token, the deactivation toggle and the route filter. The licence is static state on
 * Database, so a test that turns it off restores it in finally. Trimmed normalises run output for
 * exact comparisons.
 */
using System.Text.Json.Nodes;
using Infotelecom.Billing;
using PriveTec.ZK.StronaInternetowa._licence;
using PriveTec.ZK.StronaInternetowa.Config;
using PriveTec.ZK.StronaInternetowa.Mail;
using PriveTec.ZK.StronaInternetowa.Model;
using PriveTec.ZK.StronaInternetowa.Model.Params;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Config;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Types;
using Xunit;

namespace PriveTec.ZK.StronaInternetowa.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void TheLicenceIsRefusedWithoutTheGrant()
        {
            using var erp = new Erp();
            // The licence flag is static and shared by every test, so it must be switched back on
            // in finally.
            Database.SetLicence(LicenceChecker.Product, false);
            try
            {
                const string refused = "error: Brak licencji na dodatek Strona Internetowa (ZK). Skontaktuj się z dostawcą dodatku.";
                // Both a settings change and a job are refused with exit code 1 and the same
                // single-line message.
                Assert.Equal((1, refused), Trimmed(erp.Run("ConnectionSettings", "EmailPort=1")));
                Assert.Equal((1, refused), Trimmed(erp.Run("UploadSettlementsWorker.UploadSettlements")));
                // The refused EmailPort=1 was never stored, so the config keeps the port the fresh
                // Erp already had.
                Assert.Equal(2525, new EnovaConfig(erp.Open()).EmailPort);
            }
            finally
            {
                Database.SetLicence(LicenceChecker.Product, true);
            }
        }

        [Fact]
        public void SettingsKeepTheirStoredKeysAndEnovaConfigItsDefaults()
        {
            // This test builds its own database without Erp, so it sets the licence itself.
            Database.SetLicence(LicenceChecker.Product, true);
            // A database holding only one operator has no stored settings, so EnovaConfig shows
            // its defaults.
            var session = Database.Parse("{\"Operatorzy\":[{\"Name\":\"A\"}]}").Login().CreateSession(false, false);
            var config = new EnovaConfig(session);
            // The three update flags default to true, while the port, percent, address and SSL
            // default to zero, empty or false.
            Assert.True(config.UpdateSettlementsAfterInvoiceUpload && config.UpdateSettlementsAfterClientVerify && config.UpdateInvoicesAfterGenerate);
            Assert.Equal((0, Percent.Zero, "", false), (config.EmailPort, config.SrednieZuzycieLimitProcent, config.AdresStronyInternetowej, config.EmailSSL));

            // Each property assignment in the initializer writes straight to storage, so the page
            // object itself can be discarded.
            _ = new ConnectionSettings(Context.Empty.Clone(session))
            {
                UpdateSettlementsAfterInvoiceUpload = false,
                UpdateSettlementsAfterClientVerify = false,
                FileNamePath = "Faktura.repx"
            };
            var node = new CfgManager(session).Root.FindSubNode("Pridarex", false).FindSubNode("ZKWeb", false);
            // Only the three assigned settings are stored, in assignment order and under keys that
            // differ from the property names.
            Assert.Equal(new[] { "UpdateSettlementsInvoiceUpload", "UpdateSettlementsClientVerify", "FilePathName" }, node.Attributes.Select(a => a.Name));
            // The config object created earlier returns the new values, so it reads storage when a
            // property is read, not once at construction.
            Assert.False(config.UpdateSettlementsAfterInvoiceUpload || config.UpdateSettlementsAfterClientVerify);
            Assert.Equal("Faktura.repx", config.FilePathName);
        }

        [Fact]
        public void MailListRefusesAnAddressWithoutAtAndTestMailReportsEmptyListsAndFailedSends()
        {
            using var erp = new Erp();
            // Only the first output line is compared. An empty list is reported as information
            // with exit code 0.
            Assert.Equal((0, "Informacja: Lista maili jest pusta"), Trimmed(erp.Run("ConnectionSettings", "SendTestMessageConnectionSettings()"), 1));
            erp.Run("ConnectionSettings", "ListaMaili+=a@example.pl");

            // An address without "@" is refused with exit code 1, and the list keeps only the
            // earlier address.
            Assert.Equal((1, "error: Podana przez Ciebie wartość nie jest adresem email"), Trimmed(erp.Run("ConnectionSettings", "ListaMaili+=a.example.pl")));
            Assert.Equal(new[] { "a@example.pl" }, new MailList(erp.Open()).GetListAdresMailToSend());
            // Nothing listens on port 1, so the mail is not sent.
            Assert.Contains("Informacja: Nie udalo się wysłać wszytskich maili.", erp.Run("ConnectionSettings", "EmailPort=1", "SendTestMessageConnectionSettings()").Output);
        }

        [Fact]
        public void VerifyAndRefreshFollowThePortalLinks()
        {
            using var erp = new Erp();
            erp.Run("ConnectionSettings", "UpdateSettlementsAfterClientVerify=false");

            // In the seed, K2 has no portal link and K3's link is unverified, and the refresh job
            // reports each case separately.
            Assert.Contains("Informacja: Użytkownik nie istnieje w serwisie", erp.Run("RefreshWaterCounterWorker.OdswiezAction", "--kontrahent=K2").Output);
            Assert.Contains("Informacja: Użytkownik niezweryfikowany", erp.Run("RefreshWaterCounterWorker.OdswiezAction", "--kontrahent=K3").Output);
            Assert.Contains("Informacja: Użytkownik nikt@example.pl nie istnieje w serwisie!",
                erp.Run("WebClientWorker.VerifyClient", "--kontrahent=K2", "Email=nikt@example.pl").Output);

            // An unverified link of the same user is activated.
            Assert.Contains("Informacja: Kontrahent [Piotr Wiśniewski] został aktywowany dla piotr@example.pl",
                erp.Run("WebClientWorker.VerifyClient", "--kontrahent=K3", "Email=piotr@example.pl").Output);
            // Activation sets is_verified to 1 on the existing link and marks the contractor as a
            // web client.
            Assert.Equal(1, (int)erp.User("piotr@example.pl")["Clients"][0]["is_verified"]);
            Assert.True(erp.Open().GetCRM().Kontrahenci.WgKodu["K3"].Features.GetBool("TorvavexBokKlientWeb"));

            // A link verified for another user moves only when the question is answered yes.
            Assert.Contains("? Kontrahent Jan Kowalski jest już przypisany do jan@example.pl",
                erp.Run("WebClientWorker.VerifyClient", "--kontrahent=K1", "Email=anna@example.pl", "--no").Output);
            Assert.Single(erp.User("jan@example.pl")["Clients"].AsArray());
            Assert.Contains("Informacja: Kontrahent [Jan Kowalski] został przepięty do anna@example.pl",
                erp.Run("WebClientWorker.VerifyClient", "--kontrahent=K1", "Email=anna@example.pl").Output);
            Assert.Empty(erp.User("jan@example.pl")["Clients"].AsArray());
            Assert.Equal("K1", (string)erp.User("anna@example.pl")["Clients"][0]["client_id"]);
            // The move also rewrites the contractor's stored web e-mail to the new user.
            Assert.Equal("anna@example.pl", erp.Open().GetCRM().Kontrahenci.WgKodu["K1"].Features.GetString("TorvavexBokKlientWebMail"));
        }

        [Fact]
        public void BufferedAndCancelledInvoicesAreNeitherPrintedNorSent()
        {
            using var erp = new Erp();
            var session = erp.Open();
            var manager = new InvoiceManager(session);
            var documents = session.GetHandel().DokHandlowe;

            // Document 2 prints as an empty string, so no file is produced for it.
            Assert.Equal("", manager.PrintInvoice(documents[2]));
            string printed = manager.PrintInvoice(documents[1]);
            Assert.True(File.Exists(printed));
            // The printed file takes its name from the document number, the same name the upload
            // job sends.
            Assert.Equal("FV_1_2026.pdf", Path.GetFileName(printed));
            documents[1].Stan = StanDokumentuHandlowego.Anulowany;
            // Once document 1 is cancelled, the upload refuses it, and the portal never receives
            // an invoice_files key.
            Assert.False(manager.UploadInvoice(documents[1]));
            Assert.Null(erp.Portal["invoice_files"]);
        }

        [Fact]
        public void AWrongTokenIsAnswered401AndNothingIsMarkedAsSent()
        {
            // The token "zly" is not accepted by the portal, so each request is answered 401.
            using var erp = new Erp(token: "zly");

            // The verify job stops with exit code 1 and the HTTP error message as its output.
            Assert.Equal((1, "error: Response status code does not indicate success: 401 (Unauthorized)."),
                Trimmed(erp.Run("WebClientWorker.VerifyClient", "--kontrahent=K2", "Email=anna@example.pl")));
            // The invoice upload still prints its closing message, so the checks below show that
            // nothing was actually stored or marked.
            Assert.Contains("Informacja: Faktury i rozrachunki zostały zaktualizowane na stronie WWW", erp.Run("UploadInvoiceWorker.InvoiceUploadAction").Output);
            Assert.Contains("Informacja: Nie udało się dodać odczytów wszystkich klientów.", erp.Run("UploadReadingsWorker.UploadReadings").Output);
            Assert.Contains("Informacja: Błąd podczas aktualizacji", erp.Run("UploadSettlementsWorker.UploadSettlements").Output);
            var session = erp.Open();
            Assert.False(session.GetHandel().DokHandlowe[1].Features.GetBool("ErptBokWyslanaFTP"));
            Assert.False(session.GetBilling().B_Liczniki.Single(l => l.Kod == "L1").Odczyty.Single().Features.GetBool("ErptBokDodanyDoBazy"));
            // The portal keeps only its seeded users key, which proves no write succeeded.
            Assert.Equal(new[] { "users" }, erp.Portal.AsObject().Select(p => p.Key));
        }

        [Fact]
        public void DeaktywujTogglesAUniformStatusAndGivesAMixedOneTheFirstUsersStatus()
        {
            using var erp = new Erp(seed => seed["users"][1]["deactivation_requested"] = true);
            var form = new DeactivateUsersParams(Context.Empty.Clone(erp.Open()));
            var (anna, piotr) = (form.DeactivatedUsers[0], form.DeactivatedUsers[1]);
            // Focusing a user fills the client list with that user's contractors.
            form.FocusedUser = piotr;
            Assert.Equal("Piotr Wiśniewski", form.DeactivatedClients.Single().Nazwa);

            form.SelectedUsers = new[] { anna, piotr };
            form.Deaktywuj();
            Assert.Equal(new[] { "Oznaczono do deaktywacji", "Oznaczono do deaktywacji" }, new[] { anna.Status, piotr.Status });
            // When all selected users share one status, Deaktywuj switches it between the two
            // states.
            form.Deaktywuj();
            Assert.Equal(new[] { "Zgłoszono do deaktywacji", "Zgłoszono do deaktywacji" }, new[] { anna.Status, piotr.Status });
            // Piotr is changed by hand so the two statuses differ.
            piotr.Status = "Oznaczono do deaktywacji";
            form.Deaktywuj();
            // With mixed statuses, both users take Anna's status, since she is first in the
            // selection.
            Assert.Equal(new[] { "Zgłoszono do deaktywacji", "Zgłoszono do deaktywacji" }, new[] { anna.Status, piotr.Status });
        }

        [Fact]
        public void TheRouteFilterGivesEachWebContractorOnce()
        {
            using var erp = new Erp();
            var session = erp.Open();
            var database = session.Login.Database;
            session.GetBilling();
            // Meter L3 puts K1 on route T1, so the route filter can select it.
            database.Module<BillingData>("Billing", null).Liczniki.Add(new B_Licznik { Kod = "L3", KodKontrahenta = "K1", KodTrasy = "T1", Database = database });
            // Marking K3 as a web client brings it into the client list alongside K1.
            session.GetCRM().Kontrahenci.WgKodu["K3"].Features["TorvavexBokKlientWeb"] = true;

            var form = new InvoicesForWebClientsParams(Context.Empty.Clone(session));
            // While the route filter is off, no routes are offered.
            Assert.Empty((List<ListTrasaItem>)form.GetListKodyTrasy());
            // K1 appears once, although it now has more than one meter.
            Assert.Equal(new[] { "K1", "K3" }, form.ClientList.Select(k => k.Kod));
            form.IsTrasaActive = true;
            form.KodyTrasy = ((List<ListTrasaItem>)form.GetListKodyTrasy()).Single(t => t.KodTrasy == "T1");
            // With route T1 chosen, only K1 remains, because K3 has no meter on that route.
            Assert.Equal(new[] { "K1" }, form.ClientList.Select(k => k.Kod));
        }

        /// <summary>
        /// Drops carriage returns, trims the text and keeps the first lines entries joined by "\n".
        /// The default int.MaxValue keeps them all.
        /// </summary>
        private static (int, string) Trimmed((int Code, string Output) run, int lines = int.MaxValue) =>
            (run.Code, string.Join("\n", run.Output.Replace("\r", "").Trim().Split('\n').Take(lines)));
    }
}
