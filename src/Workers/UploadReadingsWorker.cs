/*
 * Sends each web-client customer's unsent meter readings to the website API from the meter list.
 * Each customer gets its own session: readings without the added-to-database flag become Reading
 * objects and are posted in one call. On success they are flagged in one transaction, and the
 * session is saved. A failure for one customer is logged and only sets an error flag, so the loop
 * continues and the final message reports a partial failure.
 */
using PriveTec.ZK.StronaInternetowa._licence;
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.CRM;
using Soneta.Types;
using PriveTec.ZK.StronaInternetowa.Tools;
using System;
using Infotelecom.Billing;
using PriveTec.ZK.StronaInternetowa.Model.JSON;
using System.Collections.Generic;
using Soneta.Business.Db;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.UploadReadingsWorker), typeof(B_Liczniki))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    public class UploadReadingsWorker
    {
        /// <summary>
        /// Has the Context attribute but is also set in the constructor from cx.Session.
        /// </summary>
        [Context]
        public Session Session { get; set; }
        private LogDoPliku LogDoPliku { get; set; } = new LogDoPliku();

        public UploadReadingsWorker(Context cx)
        {
            LicenceChecker.Check(cx);
            Session = cx.Session;
        }

        [Action("Wodociagi BOK/Dodaj odczyty na stronę", Mode = ActionMode.SingleSession | ActionMode.ConfirmSave | ActionMode.Progress)]
        public object UploadReadings()
        {
            LogDoPliku.WriteLine($"Dodaje odczyty do bazy");
            APIClient apiClient = new APIClient(Session);
            SubTable kontrahenci = Session.GetCRM().Kontrahenci.WgKodu;
            kontrahenci = kontrahenci[new FieldCondition.Equal("Features.TorvavexBokKlientWeb", true)];
            bool blad = false;
            foreach (Kontrahent kontrahent in kontrahenci)
            {
                try
                {
                    using (Session Ses = Session.Login.CreateSession(false, false))
                    {
                        List<Reading> readings = new List<Reading>();
                        List<B_Odczyt> readingsToMark = new List<B_Odczyt>();
                        Infotelecom.Billing.BillingModule billingModule = Ses.GetBilling();
                        // Meters are read through the customer index in the per-customer session,
                        // so the flags set later belong to that session.
                        foreach (B_Licznik licznik in billingModule.B_Liczniki.WgKontrahent[kontrahent])
                        {
                            foreach (B_Odczyt odczyt in licznik.Odczyty)
                            {
                                // Readings already flagged are skipped, so a reading is sent at
                                // most once after a successful flagging.
                                if (odczyt.Features.GetBool("ErptBokDodanyDoBazy")) { continue; }
                                Reading reading = new Reading()
                                {
                                    Stan = odczyt.StanWodomierza,
                                    NrWodomierza = licznik.AktywnyWodomierz?.NumerFizyczny,
                                    Data = odczyt.Data,
                                    Zużycie = odczyt.ZuzycieOdOstaniegoOdczytu,
                                };
                                LogDoPliku.WriteLine($"Dodaje odczyt {odczyt} z licznika {odczyt.Licznik}");
                                // readingsToMark and readings grow together, so each reading sits
                                // at the same index as its source record.
                                readingsToMark.Add(odczyt);
                                readings.Add(reading);
                            }
                        }
                        if (readings.Count > 0)
                        {
                            // Blocks on the post. On false nothing is flagged, and the same
                            // readings are sent again on the next run.
                            var post = apiClient.UploadReadings(readings).Result;
                            if (post)
                            {
                                LogDoPliku.WriteLine($"Wysyłam odczyty klienta {kontrahent}");
                                // All flags of one customer share a single transaction, committed
                                // once.
                                using (ITransaction tx = Ses.Logout(true))
                                {
                                    foreach (B_Odczyt odczyt in readingsToMark)
                                    {
                                        odczyt.Features["ErptBokDodanyDoBazy"] = true;
                                    }
                                    LogDoPliku.WriteLine($"Zatwierdzam {readingsToMark.Count} odczytów");
                                    tx.CommitUI();
                                }
                            }
                        }
                        // Runs whether or not anything was posted or flagged.
                        Ses.Save();
                    }
                }
                catch (Exception exc)
                {
                    // The error is recorded and not rethrown, so the remaining customers are still
                    // processed. An exception before Save leaves that customer's flags unsaved.
                    blad = true;
                    Tools.EnovaLog.SaveToEnovaLog($"Błąd podczas wysyłania odczytów kontrahenta {kontrahent.Nazwa}({kontrahent.Kod})");
                    Tools.EnovaLog.SaveToEnovaLog(exc);
                    LogDoPliku.WriteLine($"Błąd podczas wysyłania odczytów kontrahenta {kontrahent.Nazwa}({kontrahent.Kod})");
                    LogDoPliku.SaveEnovaError(exc, true);
                }
            }
            // A single failed customer is enough to switch to the partial-failure message.
            if (blad)
                return new MessageBoxInformation("Informacja", "Nie udało się dodać odczytów wszystkich klientów.\nWięcej informacji w Logu.");
            return new MessageBoxInformation("Informacja", "Odczyty pomyślnie zostały dodane na stronę");
        }
    }
}
