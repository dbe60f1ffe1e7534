/*
 * Form parameters for choosing clients for web invoices: an optional start date, an optional
 * B_Trasa filter and a selection of clients. ClientList is computed on every read. When
 * IsTrasaActive is on and KodTrasy is set, it takes the distinct clients of KodTrasy.Liczniki that
 * carry the TorvavexBokKlientWeb feature. Otherwise it takes every client with that feature.
 * KodyTrasy is the picker value, and choosing an item that holds a B_Trasa copies it into
 * KodTrasy. Each setter calls OnChanged so the form refreshes.
 */
using Infotelecom.Billing;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriveTec.ZK.StronaInternetowa.Model.Params
{
    public class InvoicesForWebClientsParams : ContextBase
    {
        private bool _IsFromDate;
        /// <summary>
        /// Starts at the date of the moment the object is created.
        /// </summary>
        private Date _FromDate = new Date(DateTime.Now);
        public InvoicesForWebClientsParams(Context cx) : base(cx)
        {
        }

        public bool IsFromDate
        {
            get => _IsFromDate;
            set
            {
                _IsFromDate = value;
                OnChanged();
            }
        }

        public Date FromDate
        {
            get => _FromDate;
            set
            {
                _FromDate = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The date field is editable only while IsFromDate is on.
        /// </summary>
        public bool IsReadOnlyFromDate()
        {
            return !IsFromDate;
        }

        private Kontrahent[] _SelectedClients;

        public Kontrahent[] SelectedClients
        {

            get => _SelectedClients;
            set
            {
                _SelectedClients = value;
                OnChanged();
            }
        }

        public List<Kontrahent> ClientList
        {
            get
            {
                List<Kontrahent> ClientList = new List<Kontrahent>();
                // Subtable indexed by client code; only the branch without a B_Trasa filter reads
                // from it.
                SubTable SubKontrahenci = StaticsCRMModule.GetCRM(Session).Kontrahenci.WgKodu;
                if (IsTrasaActive && KodTrasy != null)
                {
                    foreach (B_Licznik licznik in KodTrasy.Liczniki)
                    {
                        if (licznik.Kontrahent == null)
                            continue;

                        // Skips clients already added, since several B_Licznik entries can point
                        // at the same client.
                        if (ClientList.Contains(licznik.Kontrahent))
                            continue;

                        // Only clients flagged with the TorvavexBokKlientWeb feature are kept, the
                        // same rule as in the other branch.
                        if(licznik.Kontrahent.Features.GetBool("TorvavexBokKlientWeb"))
                        ClientList.Add(licznik.Kontrahent);

                    }
                }
                else
                {
                    // Filters the subtable on the feature being true, so the result keeps the
                    // client-code order.
                    SubKontrahenci = SubKontrahenci[new Soneta.Business.FieldCondition.Equal("Features.TorvavexBokKlientWeb", true)];
                    foreach (Kontrahent k in SubKontrahenci)
                    {
                        ClientList.Add(k);
                    }
                }
                return ClientList;
            }
        }


        private bool _IsAllClients;
        public bool IsAllClients
        {
            get => _IsAllClients;
            set
            {
                _IsAllClients = value;
                OnChanged();
            }
        }

       

        private B_Trasa _KodTrasy = null;

        public B_Trasa KodTrasy
        {
            get => _KodTrasy;
            set
            {
                _KodTrasy = value;
                OnChanged();
            }
        }


        private ListTrasaItem _KodyTrasy = new ListTrasaItem();


        public ListTrasaItem KodyTrasy
        {
            get
            {
                return _KodyTrasy;
            }
            set
            {
                _KodyTrasy = value;
                // An item without a B_Trasa leaves KodTrasy unchanged, so picking the empty entry
                // does not clear an earlier choice.
                if (_KodyTrasy.Trasa != null)
                {
                    KodTrasy = _KodyTrasy.Trasa;
                }
                OnChanged();
            }
        }

        public object GetListKodyTrasy()
        {
            var b = BillingModule.GetInstance(this.Session);
            List<ListTrasaItem> list = new List<ListTrasaItem>();
            // With IsTrasaActive off the list is empty. Otherwise the first entry is an empty
            // item, followed by every B_Trasa in name order.
            if (IsTrasaActive)
            {
                list.Add(new ListTrasaItem());
                foreach (var tr in b.B_Trasy.WgNazwy.ToArray())
                {
                    list.Add(new ListTrasaItem()
                    {
                        Trasa = tr
                    });
                }
            }
            return list;
        }

        private bool _IsTrasaActive;
        public bool IsTrasaActive
        {
            get => _IsTrasaActive;
            set
            {
                _IsTrasaActive = value;
                OnChanged();
            }
        }
    }
}
