/*
 * Adds a menu action on a customer form that refreshes that customer's meters after a yes/no
 * prompt. It fetches all website users and finds the one whose client list holds the customer's
 * code. Only if that client is verified does it hand the customer to WebClientWorker.DodajLicznik.
 * Exceptions are written to the file log and rethrown.
 */
using System;
using PriveTec.ZK.StronaInternetowa._licence;
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.CRM;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.RefreshWaterCounterWorker), typeof(Kontrahent))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    public class RefreshWaterCounterWorker
    {
        private LogDoPliku LogDoPliku { get; set; } = new LogDoPliku();

        public RefreshWaterCounterWorker(Context cx)
        {
            LicenceChecker.Check(cx);
        }
        /// <summary>
        /// The platform fills both properties from the action context; Kontrahent is the customer
        /// whose form is open.
        /// </summary>
        [Context]
        public Context Context { get; set; }
        [Context]
        public Kontrahent Kontrahent { get; set; }

        [Action("Wodociagi BOK/Odśwież liczniki kontrahenta", Mode = ActionMode.SingleSession | ActionMode.ConfirmSave | ActionMode.OnlyForm | ActionMode.Progress, Target = ActionTarget.Menu)]
        public MessageBoxInformation OdswiezAction()
        {
            // The refresh runs only from the Yes handler of this prompt.
            return new MessageBoxInformation("Informacja")
            {
                Text = "Czy odświeżyć liczniki kontrahenta?",
                YesHandler = () => OdswiezLiczniki(Kontrahent)
            };
        }

        public bool IsVisibleOdswiezAction()
        {
            return Context.Session.Login.Operator.Features.GetBool("TorvavexBokStronaAdmin");
        }

        /// <summary>
        /// The parameter shadows the property of the same name, and the Yes handler passes that
        /// property in.
        /// </summary>
        private object OdswiezLiczniki(Kontrahent Kontrahent)
        {
            try
            {
                CRMModule crmModule = CRMModule.GetInstance(Context.Session);
                APIClient apiClient = new APIClient(Context.Session);
                // Blocks on the asynchronous call. All users are fetched and searched locally.
                var users = apiClient.GetUsersAsync().Result;
                // Takes the first user with a client whose ID equals the customer code.
                var user = users.Find(u => u.Clients.Exists(c => c.ID == Kontrahent.Kod));
                if (user is null)
                {
                    return new MessageBoxInformation("Informacja", "Użytkownik nie istnieje w serwisie");
                }
                var clientLite = user.Clients.Find(c => c.ID == Kontrahent.Kod);
                if (!clientLite.IsVerified)
                {
                    return new MessageBoxInformation("Informacja", "Użytkownik niezweryfikowany");
                }
                // Looks the customer up again by the client ID, which equals Kontrahent.Kod
                // because of the Find above.
                Kontrahent kontrahent = crmModule.Kontrahenci.WgKodu[clientLite.ID];
                WebClientWorker worker = new WebClientWorker(Context) { Session = Context.Session };
                worker.DodajLicznik(kontrahent);
                return new MessageBoxInformation("Informacja", "Zakończono odświeżanie liczników");
            }
            catch (Exception exc)
            {
                LogDoPliku.WriteLine(exc.Message);
                LogDoPliku.WriteLine(exc.StackTrace);
                // A bare throw keeps the original stack trace after it has been logged.
                throw;
            }
        }
    }
}
