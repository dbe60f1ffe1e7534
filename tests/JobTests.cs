/*
 * Runs each add-on job end to end on a fresh Erp, then checks what it did. The job is named in the
 * first argument to erp.Run, and the remaining arguments assign settings, edit lists, call methods
 * or pass flags. Each test checks the exit code and printed text, then reads stored state back
 * through a new session from erp.Open(). It also checks what the job pushed to the portal, read as
 * JSON nodes from erp.Portal and erp.User. Some tests seed the portal through the Erp
 * constructor's callback or add records and save before running the job.
 */
using System.Collections;
using System.Globalization;
using System.Net;
using System.Text;
using Infotelecom.Billing;
using netDumbster.smtp;
using PriveTec.ZK.StronaInternetowa.Config;
using PriveTec.ZK.StronaInternetowa.Mail;
using PriveTec.ZK.StronaInternetowa.Mail.View;
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using System.Text.Json.Nodes;
using Soneta.Types;
using Xunit;

namespace PriveTec.ZK.StronaInternetowa.Tests
{
    /// <summary>One test a job, each run through the example as the ERP runs the add-on.</summary>
    public class JobTests
    {
        [Fact]
        public void SettingsPageWritesEverySettingThatEnovaConfigReadsBack()
        {
            using var erp = new Erp();
            var (code, output) = erp.Run("ConnectionSettings", "WyswietlDodatkoweInformacjeOBledach=true", "AdresStronyInternetowej=http://127.0.0.1:9",
                "AccessToken=nowy", "FTPAddress=ftp.example.pl", "FTPLogin=ftp", "FTPPassword=tajne", "UpdateSettlementsAfterInvoiceUpload=false",
                "UpdateSettlementsAfterClientVerify=false", "UpdateInvoicesAfterGenerate=false", "SrednieZuzycieLimitProcent=15%",
                "FileNamePath=Faktura.repx", "EmailLogin=bok@example.pl", "EmailPassword=haslo", "EmailServer=smtp.example.pl", "EmailPort=587",
                "EmailSSL=true", "EmailList=a@example.pl,b@example.pl");

            Assert.Equal(0, code);
            // The output also lists read-only properties of the settings page, such as its
            // visibility and a version string starting with "v. ".
            Assert.Contains("IsVisible = True", output);
            Assert.Contains("Version = v. ", output);
            // The two addresses are printed joined by a comma and a space, although they are
            // passed as one comma-separated value.
            Assert.Contains("EmailList = a@example.pl, b@example.pl", output);
            var session = erp.Open();
            var config = new EnovaConfig(session);
            Assert.True(config.WyswietlDodatkoweInformacjeOBledach);
            Assert.Equal(("http://127.0.0.1:9", "nowy"), (config.AdresStronyInternetowej, config.AccessToken));
            Assert.Equal(("ftp.example.pl", "ftp", "tajne"), (config.FTPAddress, config.FTPLogin, config.FTPPassword));
            Assert.False(config.UpdateSettlementsAfterInvoiceUpload || config.UpdateSettlementsAfterClientVerify || config.UpdateInvoicesAfterGenerate);
            // The percent entered as text, "15%", is stored as the fraction 0.15.
            Assert.Equal(0.15m, config.SrednieZuzycieLimitProcent.Value);
            // The page's FileNamePath is read back through the config's FilePathName, so the two
            // names point to the same stored value.
            Assert.Equal(("Faktura.repx", "bok@example.pl", "haslo", "smtp.example.pl", 587, true),
                (config.FilePathName, config.EmailLogin, config.EmailPassword, config.EmailServer, config.EmailPort, config.EmailSSL));
            // A new settings page built on the session splits the stored list back into separate
            // addresses.
            Assert.Equal(new[] { "a@example.pl", "b@example.pl" }, new ConnectionSettings(Context.Empty.Clone(session)).EmailList);
        }

        [Fact]
        public void MailListAddsEditsAndDeletesAddressesInTheErpStorage()
        {
            using var erp = new Erp();
            // "ListaMaili+=" adds one address per argument, and "ListaMaili-=" below removes one.
            var (code, output) = erp.Run("ConnectionSettings", "ListaMaili+=a@example.pl", "ListaMaili+=b@example.pl");
            Assert.Equal(0, code);
            // Carriage returns are dropped so the two-line check holds whatever line ending the
            // output uses.
            Assert.Contains("ListaMaili: a@example.pl\nListaMaili: b@example.pl", output.Replace("\r", ""));

            erp.Run("ConnectionSettings", "ListaMaili-=a@example.pl");
            var session = erp.Open();
            Assert.Equal(new[] { "b@example.pl" }, new MailList(session).GetListAdresMailToSend());

            // The view is initialised and created the way the UI does it, so editing the only
            // remaining row goes through the same commit path as a user edit.
            var page = new ConnectionSettings(Context.Empty.Clone(session));
            page.ListaMaili.OnInitContext(page.Context);
            var row = ((IEnumerable)page.ListaMaili.OnCreateView(page.Context)).Cast<AdresMail>().Single();
            row.Mail = "c@example.pl";
            // A null result from OnCommitting means the edit was accepted, and it is only
            // persisted by the session.Save that follows.
            Assert.Null(row.OnCommitting(page.Context));
            session.Save();
            Assert.Equal(new[] { "c@example.pl" }, new MailList(erp.Open()).GetListAdresMailToSend());
        }

        [Fact]
        public void TestMailGoesToEveryAddressOnTheList()
        {
            // The receiver listens on loopback at a random port, and that port reaches the job
            // through the EmailPort argument.
            using var smtp = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();
            using var erp = new Erp();
            var (code, output) = erp.Run("ConnectionSettings", $"EmailPort={smtp.Configuration.Port}",
                "ListaMaili+=a@example.pl", "ListaMaili+=b@example.pl", "SendTestMessageConnectionSettings()");

            Assert.Equal(0, code);
            Assert.Contains("Informacja: Wiadomość testowa została wysłana, sprawdź pocztę elektroniczną.", output);
            // The addresses are ordered so the check does not depend on the order in which the
            // mails were sent.
            Assert.Equal(new[] { "a@example.pl", "b@example.pl" }, smtp.ReceivedEmail.Select(m => m.ToAddresses[0].Address).Order());
            // The raw SMTP data is parsed with MimeKit to read the subject, sender and text body.
            // The sender is not passed here, so it comes from the settings the fresh Erp already
            // holds.
            var mail = MimeKit.MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(smtp.ReceivedEmail[0].Data)));
            Assert.Equal(("Wiadomość testowa", "bok@example.pl"), (mail.Subject, mail.From.Mailboxes.Single().Address));
            Assert.StartsWith("Ustawienia w Enova zostały skonfigurowane prawidłowo", mail.TextBody);

            // A short date with slashes still names one log file in the log folder (a new receiver:
            // the first run's client still holds its connection).
            using var smtp2 = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            // Under en-US the short date contains slashes, so the run proves that the log file
            // name is still built correctly with them.
            try { Assert.Contains("Informacja: Wiadomość testowa została wysłana", erp.Run("ConnectionSettings", $"EmailPort={smtp2.Configuration.Port}", "SendTestMessageConnectionSettings()").Output); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void VerifyClientAddsTheContractorToThePortalUser()
        {
            using var erp = new Erp();
            // "--kontrahent" picks contractor K2 as the record the job acts on, and Email names
            // the portal user.
            var (code, output) = erp.Run("WebClientWorker.VerifyClient", "--kontrahent=K2", "Email=anna@example.pl");

            Assert.Equal(0, code);
            Assert.Contains("? Dodać kontrahenta [Anna Nowak] do użytkownika anna@example.pl?", output);
            Assert.Contains("Informacja: Kontrahent [Anna Nowak] został dodany dla anna@example.pl", output);
            var link = erp.User("anna@example.pl")["Clients"][0];
            // The portal link records the contractor code, a verified flag of 1 and the
            // contractor's account number.
            Assert.Equal(("K2", 1, "27114020040000300201355387"), ((string)link["client_id"], (int)link["is_verified"], (string)link["account_number"]));
            var k2 = erp.Open().GetCRM().Kontrahenci.WgKodu["K2"];
            // Verification also writes three features on the contractor: the web-client flag, the
            // user's e-mail and today's date as the registration date.
            Assert.True(k2.Features.GetBool("TorvavexBokKlientWeb"));
            Assert.Equal("anna@example.pl", k2.Features.GetString("TorvavexBokKlientWebMail"));
            Assert.Equal(Date.Today, k2.Features.GetDate("TorvavexBokDataRejestracji"));
            // With settlement updates after verification left at their default, the run also
            // leaves K1's balance of -70 on the portal.
            Assert.Equal(-70m, (decimal)erp.Portal["balances"]["K1"]);
        }

        [Fact]
        public void RefreshWaterCounterSendsTheContractorsMeters()
        {
            using var erp = new Erp();
            // The exit code is discarded; the question and the closing message in the output show
            // that the job ran through.
            var (_, output) = erp.Run("RefreshWaterCounterWorker.OdswiezAction", "--kontrahent=K1");

            Assert.Contains("? Czy odświeżyć liczniki kontrahenta?", output);
            Assert.Contains("Informacja: Zakończono odświeżanie liczników", output);
            var meter = erp.Portal["meters"]["K1"][0];
            // Meters are keyed by contractor code. Each meter carries its code and a list of water
            // meters with their numbers.
            Assert.Equal(("L1", "W-1001"), ((string)meter["code"], (string)meter["Wodomierze"][0]["nr"]));
        }

        [Fact]
        public void RefreshWaterCountersSendsTheMetersOfEveryVerifiedWebClient()
        {
            using var erp = new Erp();
            var (_, output) = erp.Run("RefreshWaterCountersWorker.OdswiezAction");

            Assert.Contains("Informacja: Zakończono odświeżanie liczników u 1 klientów", output);
            // Only K1 appears among the meter keys, matching the count of 1 client in the message.
            Assert.Equal(new[] { "K1" }, erp.Portal["meters"].AsObject().Select(m => m.Key));
        }

        [Fact]
        public void UploadInvoiceSendsApprovedInvoicesPdfAndListThenSettlements()
        {
            using var erp = new Erp();
            var (_, output) = erp.Run("UploadInvoiceWorker.InvoiceUploadAction");

            Assert.Contains("Informacja: Faktury i rozrachunki zostały zaktualizowane na stronie WWW", output);
            // Only one file is uploaded for K1, which means only document 1 qualifies; document 2
            // stays unmarked below.
            var file = erp.Portal["invoice_files"]["K1"].AsArray().Single();
            // The file name is the document number with slashes turned into underscores: FV/1/2026
            // becomes FV_1_2026.pdf.
            Assert.Equal("FV_1_2026.pdf", (string)file["name"]);
            // A size over 100 bytes shows that real PDF content was sent, not an empty file.
            Assert.True((int)file["size"] > 100);
            Assert.Equal("FV/1/2026", (string)erp.Portal["invoices"]["K1"].AsArray().Single()["nr_dokumentu"]);
            var handel = erp.Open().GetHandel();
            // The ErptBokWyslanaFTP feature marks a document as uploaded, so it is set only on the
            // document that was sent.
            Assert.True(handel.DokHandlowe[1].Features.GetBool("ErptBokWyslanaFTP"));
            Assert.False(handel.DokHandlowe[2].Features.GetBool("ErptBokWyslanaFTP"));
            // Settlements follow the invoice upload, which is why a balance for K1 exists
            // afterwards.
            Assert.Equal(-70m, (decimal)erp.Portal["balances"]["K1"]);
        }

        [Fact]
        public void UploadSettlementsDeletesUpdatesAndAddsThemAndSendsTheBalance()
        {
            // The portal starts with settlements 1 and 3 for K1, carrying amounts the job is
            // expected to replace or remove.
            using var erp = new Erp(seed => seed["settlements"] = new JsonObject
            {
                ["K1"] = new JsonArray(
                    new JsonObject { ["uuid_settlement"] = "1", ["do_rozliczenia"] = 999 },
                    new JsonObject { ["uuid_settlement"] = "3", ["do_rozliczenia"] = 40 })
            });
            var session = erp.Open();
            var db = session.Login.Database;
            db.Rozrachunki.Add(Settlement(db, 3, TypRozrachunku.Naleznosc, 40, 40, true));   // settled: removed from the portal
            db.Rozrachunki.Add(Settlement(db, 4, TypRozrachunku.Naleznosc, 30, 0, false));   // not approved: neither sent nor counted
            db.Rozrachunki.Add(Settlement(db, 5, TypRozrachunku.Przelew, 10, 0, true));      // a transfer counts like a liability
            db.Rozrachunki.Add(Settlement(db, 6, TypRozrachunku.Naleznosc, 25, 5, true));    // new: added with what is left
            session.Save();

            var (_, output) = erp.Run("UploadSettlementsWorker.UploadSettlements");

            Assert.Contains("Informacja: Zaktualizowano rozrachunki na stronie WWW", output);
            var sent = erp.Portal["settlements"]["K1"].AsArray();
            // Settlement 1 is sent again with 120 instead of 999, and 6 is added with 25 - 5 = 20.
            // Settlement 3 is dropped because it is fully settled, while 4 (not approved) and 5 (a
            // transfer) are not in the list.
            Assert.Equal(new[] { ("1", 120m), ("6", 20m) }, sent.Select(s => ((string)s["uuid_settlement"], (decimal)s["do_rozliczenia"])).Order());
            // The expected balance adds the 10 of transfer 5 to 50, then subtracts the 120 and 20
            // still due on settlements 1 and 6, giving -80.
            Assert.Equal(50m + 10m - 120m - 20m, (decimal)erp.Portal["balances"]["K1"]);
        }

        /// <summary>
        /// Builds a settlement row for contractor K1, dated and due today, with the given amount
        /// and settled amount. Its document is numbered X/id, and the zatwierdzona flag sets that
        /// document's approval.
        /// </summary>
        internal static RozrachunekIdx Settlement(Soneta.Business.App.Database db, int id, TypRozrachunku typ, decimal kwota, decimal rozliczona, bool zatwierdzona) =>
            new RozrachunekIdx
            {
                ID = id, Database = db, KodKontrahenta = "K1", Typ = typ, Kwota = new Currency(kwota), KwotaRozliczona = new Currency(rozliczona),
                Data = Date.Today, Termin = Date.Today,
                Dokument = new DokumentRozliczany { Numer = $"X/{id}", Opis = $"Dokument {id}", Zatwierdzona = zatwierdzona }
            };

        [Fact]
        public void UploadReadingsSendsUnsentReadingsOnceAndMarksThem()
        {
            using var erp = new Erp();
            var (_, output) = erp.Run("UploadReadingsWorker.UploadReadings");
            // The second run finds nothing to send because the first run marked the reading, which
            // is why only one reading reaches the portal.
            erp.Run("UploadReadingsWorker.UploadReadings");

            Assert.Contains("Informacja: Odczyty pomyślnie zostały dodane na stronę", output);
            var reading = erp.Portal["readings"].AsArray().Single();
            // The reading is sent with its meter state, the water meter number and the
            // consumption.
            Assert.Equal((152.5m, "W-1001", 12.5m), ((decimal)reading["stan"], (string)reading["nr"], (decimal)reading["consumption"]));
            var odczyt = erp.Open().GetBilling().B_Liczniki.Single(l => l.Kod == "L1").Odczyty.Single();
            // The ErptBokDodanyDoBazy feature on the reading is what stops it from being sent
            // again.
            Assert.True(odczyt.Features.GetBool("ErptBokDodanyDoBazy"));
        }

        [Fact]
        public void VirtualAccountsSendTheNumbersOfVerifiedClients()
        {
            using var erp = new Erp();
            var (_, output) = erp.Run("VirtualCustomerAccountsWorker.SyncrhonizeVirtualAcconuts");

            Assert.Contains("? Czy wykonać synchronizację rachunków wirtualnych?", output);
            Assert.Contains("Informacja: Zakończono odświeżanie rachunków wirtualnych u 1 klientów", output);
            Assert.Equal("61109010140000071219812874", (string)erp.User("jan@example.pl")["Clients"][0]["account_number"]);
            // Piotr's link gets no account number, since only verified clients are synchronised.
            Assert.Null(erp.User("piotr@example.pl")["Clients"][0]["account_number"]);
        }

        [Fact]
        public void BillingWebClientsMakesApprovedInvoicesInTheSeriesAndUploadsThem()
        {
            using var erp = new Erp();
            // "FakturwanieMasoweParams.DataDokumentu" sets the document date on a nested parameter
            // object, and IsAllClients selects every client instead of a chosen list.
            var (_, output) = erp.Run("InvoiceForWebClientsWorker.CreateInvoices", "IsAllClients=true", "SeriaFaktury=WEB",
                "FakturwanieMasoweParams.DataDokumentu=2026-12-14");

            Assert.Contains("Informacja: Fakturowanie klientów Web zakończone", output);
            // Invoices are found by the chosen date, so documents that were already stored are not
            // counted.
            var billed = erp.Open().GetHandel().DokHandlowe.Where(d => d.Data == new Date(new DateTime(2026, 12, 14))).ToList();
            var invoice = Assert.Single(billed);
            Assert.Equal(("K1", "WEB", StanDokumentuHandlowego.Zatwierdzony), (invoice.Kontrahent.Kod, invoice.Seria, invoice.Stan));
            // The portal's invoice list for K1 must hold the new invoice's stored full number,
            // which shows the new invoice was uploaded.
            Assert.Contains(erp.Portal["invoices"]["K1"].AsArray(), i => (string)i["nr_dokumentu"] == invoice.NumerPelnyZapisany);
        }

        [Fact]
        public void DeactivateUsersSendsTheMarkedUsers()
        {
            // The seed marks the second portal user as having asked for deactivation.
            using var erp = new Erp(seed => seed["users"][1]["deactivation_requested"] = true);
            // The selection is set first, then Deaktywuj() runs on it.
            var (_, output) = erp.Run("DeactivateUsersWorker.DeactivateUsers", "SelectedUsers=piotr@example.pl", "Deaktywuj()");

            Assert.Contains("Informacja: Deaktywowano 1 użytkowników strony", output);
            Assert.True((bool)erp.User("piotr@example.pl")["deactivated"]);
            // A user who was not selected gets no deactivated field at all.
            Assert.Null(erp.User("anna@example.pl")["deactivated"]);
        }
    }
}
