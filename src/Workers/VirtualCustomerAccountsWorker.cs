/*
 * Sends the virtual bank account number of every verified, existing customer linked to a website
 * user to the API in one batch. The action first asks for confirmation, and its yes-handler
 * performs the sync.
 */
using PriveTec.ZK.StronaInternetowa.Model;
using PriveTec.ZK.StronaInternetowa.Model.JSON;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.CRM;
using System;
using System.Collections.Generic;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.VirtualCustomerAccountsWorker), typeof(Kontrahenci))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    public class VirtualCustomerAccountsWorker : ContextBase
    {
        public VirtualCustomerAccountsWorker(Context cx) : base(cx)
        {
            _licence.LicenceChecker.Check(cx);
        }

        [Action("Wodociagi BOK/Synchronizuj rachunki wirtualne klientów", Mode = ActionMode.ReadOnlySession)]
        public MessageBoxInformation SyncrhonizeVirtualAcconuts()
        {
            // The sync runs only if the operator answers yes. The handler's return value becomes
            // the next message shown.
            return new MessageBoxInformation("Informacja")
            {
                Text = $"Czy wykonać synchronizację rachunków wirtualnych?",
                YesHandler = SynchronizeAccounts
            };
        }

        public object SynchronizeAccounts()
        {
            try
            {
                int count = 0;
                CRMModule crm = CRMModule.GetInstance(Session);
                APIClient client = new APIClient(Session);

                List<Client> clients = new List<Client>();

                var klienci = client.GetUsersAsync().Result;
                foreach (User user in klienci)
                {
                    foreach (var item in user.Clients) {

                        // Unverified links are skipped, so their accounts are never sent.
                        if (!item.IsVerified) continue;

                        Kontrahent klient = crm.Kontrahenci.WgKodu[item.ID];

                        // Codes with no matching Enova customer are skipped rather than failing
                        // the whole sync.
                        if (klient == null) continue;

                        // The entry carries the customer code, the user's email and the account
                        // number read from the customer's feature.
                        Client cl = new Client(item.ID, user.Email);
                        cl.NrRachunkuWirt = klient.Features.GetString("TorvavexBokRachWirt");
                        clients.Add(cl);
                        count++;
                    }
                }

                // Everything goes in a single request after the loop, so a failure here sends
                // nothing.
                var p = client.VirtualAccountsPostAsync(clients).Result;

                // The count reports only the entries sent, not all the links the users list.
                return new MessageBoxInformation("Informacja", $"Zakończono odświeżanie rachunków wirtualnych u {count} klientów");

            }
            catch
            {
                throw;
            }
        }
    }
}
