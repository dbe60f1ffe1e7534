/*
 * Form parameters that list the users returned by APIClient.GetUsersToDeactivate and the clients
 * of the focused user, and that toggle the status text of the selected users. The constructor
 * fetches the users synchronously and focuses the first one, which fills DeactivatedClients with
 * names looked up by client code. Deaktywuj changes only the Status strings held in memory; this
 * class sends nothing back.
 */
using Soneta.Business;
using Soneta.CRM;
using PriveTec.ZK.StronaInternetowa.Model.JSON;
using System.Collections.Generic;
using System.Linq;

namespace PriveTec.ZK.StronaInternetowa.Model.Params
{
    public class DeactivateUsersParams : ContextBase
    {
        public DeactivateUsersParams(Context cx) : base(cx)
        {
            PrepareLists();
        }

        public List<DeactivatedUser> DeactivatedUsers { get; set; } = new List<DeactivatedUser>();
        public List<DeactivatedClient> DeactivatedClients { get; set; } = new List<DeactivatedClient>();

        private DeactivatedUser _FocusedUser = null;
        public DeactivatedUser FocusedUser
        {
            get
            {
                return _FocusedUser;
            }
            set
            {
                _FocusedUser = value;
                // Setting null keeps the previous client list.
                if (_FocusedUser != null)
                {
                    // The focused user's own list is shown, so the names filled in below are
                    // written into that user's DeactivatedClient objects.
                    DeactivatedClients = _FocusedUser.Clients;
                    // A separate session, disposed after the lookup, resolves the client names.
                    using (Session session = this.Session.Login.CreateSession(false, false))
                    {
                        CRMModule kontrahenci = CRMModule.GetInstance(session);
                        foreach (DeactivatedClient dc in DeactivatedClients)
                        {
                            // An unknown code leaves Nazwa null.
                            dc.Nazwa = kontrahenci.Kontrahenci.WgKodu[dc.Kod]?.Nazwa;
                        }
                    }
                }
                OnChanged();
            }
        }

        public DeactivatedUser[] SelectedUsers { get; set; }

        private void PrepareLists()
        {
            APIClient client = new APIClient(this.Session);
            // .Result blocks construction until the API answers; an API failure makes the
            // constructor throw.
            DeactivatedUsers = new List<DeactivatedUser>(client.GetUsersToDeactivate().Result);
            FocusedUser = DeactivatedUsers.FirstOrDefault();
            OnChanged();
        }

        public void Deaktywuj()
        {
            bool manyStatus = false;
            string status = string.Empty;
            if (this.SelectedUsers != null && SelectedUsers.Length > 0)
            {
                string statusFirstUser = this.SelectedUsers.First().Status;
                foreach (DeactivatedUser selectedUser in this.SelectedUsers)
                {
                    if (statusFirstUser != selectedUser.Status)
                        manyStatus = true;
                }

                // Mixed statuses are first set to the first user's status, so a second call then
                // toggles all the selected users together.
                if (manyStatus)
                {
                    status = this.SelectedUsers.First().Status;
                    foreach (DeactivatedUser selectedUser in this.SelectedUsers)
                    {
                        selectedUser.Status = status;
                    }
                }
                else
                {
                    // Matching statuses toggle: "Zgłoszono do deaktywacji" becomes "Oznaczono do
                    // deaktywacji", and any other status becomes "Zgłoszono do deaktywacji".
                    status = this.SelectedUsers.First().Status == "Zgłoszono do deaktywacji" ?
                        "Oznaczono do deaktywacji" :
                        "Zgłoszono do deaktywacji";

                    foreach (DeactivatedUser selectedUser in this.SelectedUsers)
                    {
                        selectedUser.Status = status;
                    }
                }
            }

            OnChanged();
        }
    }
}
