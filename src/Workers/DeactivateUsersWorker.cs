/*
 * Registers an action on the contractor list. The action opens a form of portal users who asked
 * for deactivation, and on accept it sends the marked ones to the portal through APIClient and
 * reports how many it sent. Building the worker throws without the add-on's licence. The action is
 * offered only to operators whose feature TorvavexBokStronaAdmin is true.
 */
using System.Linq;
using PriveTec.ZK.StronaInternetowa._licence;
using PriveTec.ZK.StronaInternetowa.Model;
using PriveTec.ZK.StronaInternetowa.Model.Params;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.CRM;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.DeactivateUsersWorker), typeof(Kontrahenci))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    /// <summary>
    /// Lists the portal users who asked for deactivation and deactivates those marked on the form.
    /// </summary>
    public class DeactivateUsersWorker
    {
        public DeactivateUsersWorker(Context cx)
        {
            LicenceChecker.Check(cx);
        }

        [Context]
        public Context Context { get; set; }

        [Action("Wodociagi BOK/Deaktywuj użytkowników strony", Mode = ActionMode.ReadOnlySession, Target = ActionTarget.Menu)]
        public object DeactivateUsers()
        {
            // The ERP builds the form from the context, and its accept calls
            // DeactivateUsersWithParams with the filled form.
            return QueryContextInformation.Create<DeactivateUsersParams>(p => DeactivateUsersWithParams(p));
        }

        public bool IsVisibleDeactivateUsers()
        {
            return Context.Session.Login.Operator.Features.GetBool("TorvavexBokStronaAdmin");
        }

        private object DeactivateUsersWithParams(DeactivateUsersParams p)
        {
            // Only users with exactly this status text are sent; every other status is skipped.
            var users = p.DeactivatedUsers.Where(u => u.Status == "Oznaczono do deaktywacji").ToList();
            // Wait blocks until the portal call ends, and a failed call throws, so no message is
            // shown.
            new APIClient(p.Session).DeactivateUser(users).Wait();
            return new MessageBoxInformation("Informacja", $"Deaktywowano {users.Count} użytkowników strony");
        }
    }
}
