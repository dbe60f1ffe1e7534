/*
 * Registers a toolbar action on the customer list that mirrors each linked customer's settlements
 * and balance to the website API. It fetches all website users, then handles every customer code
 * each user lists. For each customer it reads the Enova settlements and the API's settlements,
 * then builds a list to post, a list to delete and a balance. It then calls delete, post and
 * balance update in that order. A failure for one customer is logged and the run moves on to the
 * next customer, while a failure outside that loop is logged to the file log and the Enova log.
 */
using PriveTec.ZK.StronaInternetowa.Config;
using PriveTec.ZK.StronaInternetowa.Model;
using PriveTec.ZK.StronaInternetowa.Model.JSON;
using PriveTec.ZK.StronaInternetowa.Tools;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Linq;


[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.UploadSettlementsWorker), typeof(Kontrahenci))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    public class UploadSettlementsWorker
    {
        /// <summary>
        /// Captured from the context at construction and used for every API and CRM call in the
        /// action.
        /// </summary>
        Session Session { get; }
        /// <summary>
        /// Each worker instance gets its own file logger, including instances created by
        /// WebClientWorker.
        /// </summary>
        LogDoPliku LogDoPliku { get; set; } = new LogDoPliku();

        public UploadSettlementsWorker(Context cx)
        {
            // The licence check runs on every construction, so it also runs when other workers
            // create this one internally.
            _licence.LicenceChecker.Check(cx);
            Session = cx.Session;
        }

        [Action("Wodociagi BOK - Aktualizuj rozrachunki na stronie WWW",
        Mode = ActionMode.ReadOnlySession, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.DOCUMENT)]
        public object UploadSettlements()
        {
            try
            {
                LogDoPliku.WriteLine("Synchronizacja rozrachunków");
                var client = new APIClient(Session);
                // The async API calls are blocked on with Result, so the action runs synchronously
                // on the calling thread.
                var klienci = client.GetUsersAsync().Result;
                CRMModule crm = CRMModule.GetInstance(Session);
                bool blad = false;
                foreach (PriveTec.ZK.StronaInternetowa.Model.JSON.User u in klienci)
                {
                    foreach (ClientLite clientLite in u.Clients)
                    {
                        // A failure for one customer is logged, the loop moves on to the next
                        // customer, and the result then reports it.
                        try
                        {
                            Kontrahent kontr = crm.Kontrahenci.WgKodu[clientLite.ID];

                            LogDoPliku.WriteLine($"Synchronizuje rozrachunki klienta {kontr}");

                            // Every settlement of the customer is read here, including settled and
                            // unapproved ones, because the delete list below starts from all of
                            // them.
                            SubTable<RozrachunekIdx> settlements = kontr.Rozrachunki;

                            decimal ileNaDzien = 0;
                            decimal minusNaleznosci = 0;

                            bool nowaApi = false;
                            var settlementsApi = client.GetSettlementsAsync(kontr.Kod).Result;
                            // A null reply means no settlements could be matched, so every
                            // qualifying receivable is treated as new and nothing is removed from
                            // the delete list.
                            if (settlementsApi != null) nowaApi = true;

                            //lista rozrachunków do wysyłki
                            List<RozrachunekIdx> doWyslania = new List<RozrachunekIdx>();
                            //list rozrachunków z Enovy do porównania
                            List<RozrachunekIdx> doPorownania = new List<RozrachunekIdx>(settlements.ToList());
                            
                            // A single pass builds the balance, the list to send, and the
                            // reduction of the delete list.
                            foreach (RozrachunekIdx settlement in settlements) {
                                // Settlements with nothing left to settle or on unapproved
                                // documents count neither toward the balance nor toward sending.
                                if (settlement.DoRozliczenia == 0 || settlement.Dokument.Zatwierdzona == false) continue;

                                // Open liabilities and transfers raise the balance by their
                                // remaining amount.
                                if (settlement.Typ == TypRozrachunku.Zobowiazanie || settlement.Typ == TypRozrachunku.Przelew)
                                {
                                    LogDoPliku.WriteLine("Sprawdzam zobowiązanie "+settlement.Dokument.Opis);
                                    ileNaDzien += settlement.DoRozliczenia.Value;
                                }
                                //Do Synchronizacji - wszystkie nie rozliczone
                                if (!settlement.Dokument.Rozliczono && settlement.Typ == TypRozrachunku.Naleznosc)
                                {
                                    if (nowaApi)
                                    {
                                        
                                        // Matching uses the Enova settlement ID rendered as a
                                        // string against the UUID returned by the API.
                                        var findOnApi = settlementsApi.FirstOrDefault(sett => sett.SettlementUuid == settlement.ID.ToString());
                                        if (findOnApi != null)
                                        {
                                            //jest na stronie WWW - aktualizuje_
                                            doPorownania.Remove(settlement);

                                            LogDoPliku.WriteLine("Dodaje należność do aktualizacji " + settlement.Dokument.Opis);
                                            doWyslania.Add(settlement);
                                        }
                                        else
                                        {
                                            //nie ma na stronie WWW - dodaje
                                            LogDoPliku.WriteLine("Dodaje należność " + settlement.Dokument.Opis);
                                            doWyslania.Add(settlement);
                                        }
                                    }else
                                    {
                                        LogDoPliku.WriteLine("Dodaje należność " + settlement.Dokument.Opis);
                                        doWyslania.Add(settlement);
                                    }

                                    // Every qualifying receivable lowers the balance, whether it
                                    // is new or already on the site.
                                    minusNaleznosci -= settlement.DoRozliczenia.Value;
                                }
                            }

                            //rozrachunki do usunięcia (z pominięciem zaaktualizowanych)
                            List<Settlement> doUsunieciaLista = new List<Settlement>();
                            // What remains here is every settlement of the customer except
                            // receivables already found on the site. Without a usable API reply,
                            // that means all of them.
                            foreach (RozrachunekIdx item in doPorownania)
                            {
                                doUsunieciaLista.Add(new Settlement(item));
                            }

                            // Example: an open liability of 50 and an open receivable of 120 give
                            // 50 + (−120) = −70.
                            ileNaDzien += minusNaleznosci;

                            LogDoPliku.WriteLine($"Usuwam rozrachunki {kontr}");

                            // Deleting runs before posting, so the updated receivables, which were
                            // removed from the delete list, are not affected by the delete.
                            var response = client.DeleteSettlementsAsync(doUsunieciaLista).Result;

                            //wysyłanie rozrachunków
                            LogDoPliku.WriteLine("Wysyłam rozrachunki");
                            var response2 = client.SettlementPostAsync(doWyslania, kontr.Kod).Result;

                            //aktualizacja balansu
                            LogDoPliku.WriteLine($"Aktualizuje balans na {ileNaDzien}");
                            // The balance is sent even when nothing was posted, so a customer with
                            // no open items is updated too.
                            var response3 = client.BalanceUpdateAsync(ileNaDzien, kontr).Result;

                            doWyslania.Clear();

                        }
                        catch (Exception ex)
                        {
                            blad = true;
                            LogDoPliku.WriteLine(ex.Message);
                        }
                    }
                }
                // Any single customer failure turns the final message into a partial-failure
                // notice. Customers that succeeded are not rolled back.
                if (blad)
                    return new MessageBoxInformation("Informacja", "Nie udało się zaktualizować rozrachunków wszystkich klientów.\nWięcej informacji w Logu.");
                LogDoPliku.WriteLine("Zaktualizowano rozrachunki");
                return new MessageBoxInformation("Informacja", "Zaktualizowano rozrachunki na stronie WWW");
            }
            catch (Exception ex)
            {
                LogDoPliku.WriteLine(ex.Message);
                LogDoPliku.WriteLine(ex.StackTrace);
                EnovaLog.SaveToEnovaLog(ex);
                return new MessageBoxInformation("Informacja", "Błąd podczas aktualizacji");
            }
        }

        /// <summary>
        /// Returns the operator's boolean feature flag, paired by name with UploadSettlements to
        /// decide whether that action is shown.
        /// </summary>
        public bool IsVisibleUploadSettlements() 
        {
            return Session.Login.Operator.Features.GetBool("TorvavexBokStronaAdmin");
        }

    }
}
