/*
 * Adds a menu action that refreshes the meters of every verified website client after a
 * confirmation prompt. It fetches all website users, walks each user's clients, skips unverified
 * ones and those with no customer of that code, and hands the rest to
 * WebClientWorker.DodajLicznik. It returns the count of refreshed clients. Progress and errors go
 * to the file log, and exceptions are rethrown.
 */
using System;
using PriveTec.ZK.StronaInternetowa._licence;
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.CRM;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.RefreshWaterCountersWorker), typeof(Kontrahent))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    public class RefreshWaterCountersWorker
    {
        private Session Session { get; set; }
        private LogDoPliku LogDoPliku { get; set; } = new LogDoPliku();

        public RefreshWaterCountersWorker(Context cx)
        {
            LicenceChecker.Check(cx);
            // The session is captured at construction and used by the refresh, while the
            // visibility check reads Context.Session.
            Session = cx.Session;
        }
        [Context]
        public Context Context { get; set; }

        [Action("Wodociagi BOK/Odśwież wszystkie liczniki u klientów Web", Mode = ActionMode.SingleSession | ActionMode.ConfirmSave | ActionMode.OnlyForm | ActionMode.Progress, Target = ActionTarget.Menu)]
        public MessageBoxInformation OdswiezAction()
        {
            return new MessageBoxInformation("Informacja")
            {
                Text = "Czy odświeżyć wszytkie liczniki na stronie?",
                YesHandler = () => OdswiezLiczniki()
            };
        }

        /// <summary>
        /// Only operators with the TorvavexBokStronaAdmin feature see this action.
        /// </summary>
        public bool IsVisibleOdswiezAction()
        {
            return Context.Session.Login.Operator.Features.GetBool("TorvavexBokStronaAdmin");
        }

        /// <summary>
        /// count increases once per refreshed client entry, not per user. A user with two verified,
        /// matched clients adds 2, and a client ID listed under two users is refreshed and counted
        /// twice.
        /// </summary>
        public object OdswiezLiczniki()
        {
            try
            {
                int count = 0;
                LogDoPliku.WriteLine("Rozpoczynam synchroninzację liczników");
                CRMModule crmModule = CRMModule.GetInstance(Session);
                APIClient apiClient = new APIClient(Session);
                var users = apiClient.GetUsersAsync().Result;
                foreach (var user in users)
                {
                    foreach (var clientLite in user.Clients)
                    {
                        LogDoPliku.WriteLine($"Sprawdzam użytkownika {clientLite.ID}");
                        if (!clientLite.IsVerified)
                        {
                            LogDoPliku.WriteLine($"Użytkownik {clientLite.ID} nie jest zweryfikowany");
                            continue;
                        }
                        Kontrahent kontrahent = crmModule.Kontrahenci.WgKodu[clientLite.ID];
                        // A client ID with no matching customer code is skipped without a log line
                        // and is not counted.
                        if (kontrahent is null)
                        {
                            continue;
                        }
                        // Each client gets a new worker on an empty context cloned around the same
                        // shared session.
                        WebClientWorker worker = new WebClientWorker(Context.Empty.Clone(Session)) { Session = Session };
                        worker.DodajLicznik(kontrahent);
                        count += 1;
                    }
                }
                LogDoPliku.WriteLine("Zakończono doświeżanie liczników");
                return new MessageBoxInformation("Informacja", $"Zakończono odświeżanie liczników u {count} klientów");
            }
            catch (Exception e)
            {
                LogDoPliku.WriteLine(e.Message);
                LogDoPliku.WriteLine(e.StackTrace);
                throw;
            }
        }
    }
}
