/*
 * Links the first selected customer to a website user chosen by email in a parameter dialog. If
 * another user holds a verified link, it offers to reassign the customer (Przepnij). If the user
 * already lists the customer, it activates the link at once. Otherwise it offers to add the
 * customer (AddClient). Successful paths write Enova features and may trigger a settlement upload
 * before saving the session. FirstSelected is set in VerifyClientWithParams and read later by the
 * yes-handlers, so those handlers rely on that call having run first.
 */
using PriveTec.ZK.StronaInternetowa.Config;
using PriveTec.ZK.StronaInternetowa.Model;
using PriveTec.ZK.StronaInternetowa.Model.JSON;
using PriveTec.ZK.StronaInternetowa.Model.Params;
using PriveTec.ZK.StronaInternetowa.Tools;
using Infotelecom.Billing;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.CRM;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.WebClientWorker), typeof(Kontrahenci))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    public class WebClientWorker
    {
        LogDoPliku LogDoPliku { get; set; } = new LogDoPliku();

        public WebClientWorker(Context cx)
        {
            _licence.LicenceChecker.Check(cx);
        }

        /// <summary>
        /// These properties are filled in by the Soneta context attributes before the action runs.
        /// </summary>
        [Context]
        public Context Context { get; set; }
        [Context]
        public Session Session { get; set; }
        [Context]
        public Kontrahent[] KontrahenciTable { set; get; }

        /// <summary>
        /// Shared between the dialog step and the deferred yes-handlers that run after the operator
        /// confirms.
        /// </summary>
        Kontrahent FirstSelected;

        [Action("Wodociagi BOK - Weryfikuj jako klienta Web",
        Mode = ActionMode.ReadOnlySession, Icon = ActionIcon.REFRESH, Target = ActionTarget.ToolbarWithText)]
        public object VerifyClient()
        {
            // Shows the parameter dialog and calls VerifyClientWithParams with the filled
            // parameters.
            return QueryContextInformation.Create<UpdateClientIdParams>(p => VerifyClientWithParams(p));
        }

        public bool IsVisibleVerifyClient()
        {
            // The action is shown only to operators with this boolean feature.
            return Context.Session.Login.Operator.Features.GetBool("TorvavexBokStrona");
        }

        public object VerifyClientWithParams(UpdateClientIdParams prms)
        {
            try
            {
                // Only the first selected customer is handled, whatever the size of the selection.
                FirstSelected = KontrahenciTable[0];
                var client = new APIClient(Session);
                var klienci = client.GetUsersAsync().Result;

                // Emails are compared exactly, and the first matching user wins.
                var searchUser = klienci.Find(u => u.Email == prms.Email);

                if (searchUser == null) return new MessageBoxInformation("Informacja", $"Użytkownik {prms.Email} nie istnieje w serwisie!");

                //Sprawdzam czy użytkownik już ma kontrahenta
                //czy inny użytkownik ma kontrahenta
                var checkOtherUsersClient = klienci.Any(u => u.Clients.Any(c => c.ID == FirstSelected.Kod));

                // The check covers every user, the chosen one included. Only a verified link held
                // by a different email stops the flow below.
                if (checkOtherUsersClient)
                {
                    //ktos ma kontrahenta!
                    var verifiedUser = klienci.Find(u => u.Email != prms.Email && u.Clients.Any(c => c.ID == FirstSelected.Kod && c.IsVerified));
                    // Only a link verified for another user triggers the reassign prompt, which
                    // names that user.
                    if (verifiedUser != null)
                    {
                        return new MessageBoxInformation("Informacja", $"Kontrahent {FirstSelected.Nazwa} jest już przypisany do {verifiedUser.Email} {Environment.NewLine}Zmienić przypisanie kontrahenta do użytkownika {prms.Email}?")
                        {
                            YesHandler = () => Przepnij(prms.Email, prms.DataRejestracji, FirstSelected.Kod, Context.Session)
                        };
                    }
                }

                // If the chosen user already lists this customer, activation runs directly without
                // another prompt.
                foreach (ClientLite item in searchUser.Clients)
                {
                    if (item.ID == FirstSelected.Kod)
                    {
                        //WERYFIKACJA

                        var activate = client.UserActivationAsync(FirstSelected, prms.Email).Result;
                        // If activation does not return "OK", the loop continues and the method
                        // falls through to the add prompt.
                        if (activate == "OK")
                        {
                            // Meters are sent before the Enova features are written, so a meter
                            // failure leaves the features unchanged.
                            DodajLicznik(FirstSelected);

                            UpdateInEnova(true, prms.Email, prms.DataRejestracji, Context.Session);


                            //aktualizacja rozrachunków
                            var config = new EnovaConfig(Session);
                            // The settlement upload is skipped for the session named
                            // "SynchronizatorZK". Its returned message is discarded, and its
                            // errors are handled inside UploadSettlements.
                            if (config.UpdateSettlementsAfterClientVerify && Context.Session.Name != "SynchronizatorZK")
                            {
                                //Context zwykly
                                UploadSettlementsWorker worker = new UploadSettlementsWorker(Context);
                                worker.UploadSettlements();
                            }


                            // Saving after the upload persists the feature changes committed in
                            // UpdateInEnova.
                            Context.Session.Save();
                            return new MessageBoxInformation("Informacja", "Kontrahent [" + FirstSelected.Nazwa + "] został aktywowany dla " + prms.Email);
                        }
                    }
                }

                //NIE MA KONTRAHENTA - DODANIE
                return new MessageBoxInformation("Informacja", $"Dodać kontrahenta [{FirstSelected.Nazwa}] do użytkownika {prms.Email}?")
                {
                    YesHandler = () => AddClient(prms, Context.Session)
                };
                
            }
            catch (Exception ex)
            {
                // Errors are logged and passed on, so the operator sees them.
                EnovaLog.SaveToEnovaLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the web-client flag, registration date and email onto FirstSelected, not onto a
        /// customer passed in.
        /// </summary>
        private void UpdateInEnova(bool verify, string email, Date dataRejestracji, Session session)
        {
            // Logout(true) opens an editable transaction. The features are committed here, and the
            // caller saves the session afterwards.
            using (var tr = session.Logout(true))
            {
                if (verify) {
                    FirstSelected.Features["TorvavexBokKlientWeb"] = verify;
                    FirstSelected.Features["TorvavexBokDataRejestracji"] = dataRejestracji;
                    FirstSelected.Features["TorvavexBokKlientWebMail"] = email;
                }
                else
                {
                    FirstSelected.Features["TorvavexBokKlientWeb"] = verify;
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Runs after the operator confirms adding. Unlike the verify and reassign paths, it does
        /// not call DodajLicznik.
        /// </summary>
        private object AddClient(UpdateClientIdParams prms, Session session)
        {
            //logika dodawania uzytkownika
            var client = new APIClient(session);
            // Activation uses FirstSelected as it stands when the operator confirms.
            var activate = client.UserActivationAsync(FirstSelected, prms.Email).Result;
            if (activate == "OK")
            {
                UpdateInEnova(true, prms.Email, prms.DataRejestracji, session);

                //aktualizacja rozrachunków
                var config = new EnovaConfig(Session);
                if (config.UpdateSettlementsAfterClientVerify && Session.Name != "SynchronizatorZK")
                {
                    // Here the upload worker gets a fresh context cloned from an empty one for
                    // this session, rather than the injected Context.
                    Context context = Context.Empty.Clone(Session);
                    UploadSettlementsWorker worker = new UploadSettlementsWorker(context);
                    worker.UploadSettlements();
                }

                session.Save();
                return new MessageBoxInformation("Informacja", "Kontrahent [" + FirstSelected.Nazwa + "] został dodany dla " + prms.Email);
            }
            else return "Nieznany błąd podczas dodawania kontrahenta do użytkownika strony";
        }

        private object Przepnij(string email, Date dataRejestracji, string code, Session session)
        {
            var client = new APIClient(Context.Session);
            // Asks the API to move the customer code to the given email, and the reply is a
            // success flag.
            var przepin = client.ChangeClient(email, code).Result;

            if (przepin)
            {
                // Meters are sent before the features are written, the same order as in the direct
                // verification path.
                DodajLicznik(FirstSelected);
                UpdateInEnova(true, email, dataRejestracji, session);

                //aktualizacja rozrachunków
                var config = new EnovaConfig(Context.Session);
                if (config.UpdateSettlementsAfterClientVerify && Context.Session.Name != "SynchronizatorZK")
                {
                    UploadSettlementsWorker worker = new UploadSettlementsWorker(Context);
                    worker.UploadSettlements();
                }


                session.Save();
                return new MessageBoxInformation("Informacja", "Kontrahent [" + FirstSelected.Nazwa + "] został przepięty do " + email);
            }
            else return "Nieznany błąd podczas dodawania kontrahenta do użytkownika strony";
        }

        /// <summary>
        /// Builds one entry per meter point of the customer, each with its water meters, and posts
        /// them all in a single request under the customer code.
        /// </summary>
        public void DodajLicznik(Kontrahent Kontrahent)
        {
            //Logika dodawaia Licznika
            try
            {
                BillingModule billings = BillingModule.GetInstance(Session);
                // The meter points are looked up by customer through the billing module's index.
                var liczniki = billings.B_Liczniki.WgKontrahent[Kontrahent];
                List<Licznik> deviceListJson = new List<Licznik>();

                foreach (B_Licznik item in liczniki)
                {
                    LogDoPliku.WriteLine($"Sprawdzam licznik {item.Nazwa}");

                    Licznik lk = new Licznik()
                    {
                        Kod = item.Kod,
                        Aktywny = item.Aktywny,
                        LokalizacjaDlugosc = item.LokalizacjaDlugosc,
                        LokalizacjaSzerokosc= item.LokalizacjaSzerokosc
                    };

                    foreach (B_Wodomierz wodomierz in item.Wodomierze)
                    {
                        LogDoPliku.WriteLine($"Sprawdzam wodomierz {wodomierz.ID}");

                        Wodomierz wds = new Wodomierz()
                        {
                            Numer = wodomierz.NumerFizyczny,
                            Aktywny = wodomierz.Aktywny,
                            Legalizacja = (DateTime)wodomierz.Legalizacja
                        };
                        lk.Wodomierze.Add(wds);
                    }
                    deviceListJson.Add(lk);
                }

                var client = new APIClient(Session);
                
                LogDoPliku.WriteLine("Synchronizuje liczniki");
                // The send happens once, after all meter points are collected, so an error in the
                // loop sends nothing.
                var send = client.PostLicznikiAsync(deviceListJson, Kontrahent.Kod).Result;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
