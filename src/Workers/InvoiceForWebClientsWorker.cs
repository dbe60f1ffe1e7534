/*
 * Bills the water meters of web customers in bulk from the trade-document toolbar. The action
 * first asks for customer parameters and gathers the meters of either every listed customer or
 * only the selected ones. It then asks for bulk-billing parameters and runs the billing in its own
 * session, which is saved. After that, the invoices on the billing date are moved to the chosen
 * series and approved again in two further sessions. When the configuration allows it, an invoice
 * upload to the website follows, built on the caller's session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriveTec.ZK.StronaInternetowa._licence;
using PriveTec.ZK.StronaInternetowa.Model;
using PriveTec.ZK.StronaInternetowa.Model.Params;
using Infotelecom.Billing;
using PriveTec.ZK.StronaInternetowa.Tools;
using PriveTec.ZK.StronaInternetowa.Config;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Tools;
using Soneta.Types;
using Soneta.Business.UI;
using Soneta.Business.Db;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.InvoiceForWebClientsWorker), typeof(DokHandlowe))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    /// <summary>
    /// Derives from ContextBase, so the Session used by the visibility check comes from the base
    /// class rather than from this file.
    /// </summary>
    public class InvoiceForWebClientsWorker : ContextBase
    {
        public InvoiceForWebClientsWorker(Context cx) : base(cx)
        {
            // The licence is checked in the constructor, so no action of this worker can run
            // without passing it.
            LicenceChecker.Check(cx);
        }

        [Action("Wodociagi BOK - Wystaw fakturę dla klientów Web", Mode = ActionMode.SingleSession | ActionMode.ConfirmSave | ActionMode.Progress, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.ACCEPT)]
        public object CreateInvoices()
        {
            // Does no work itself: it returns a parameter form, and the billing chain starts only
            // when the lambda runs with the filled InvoicesForWebClientsParams.
            return QueryContextInformation.Create<InvoicesForWebClientsParams>((p) => CreateInvoicesWithParams(p));
        }

        /// <summary>
        /// The action shows only to operators whose TorvavexBokStrona feature is set.
        /// </summary>
        public bool IsVisibleCreateInvoices()
        {
            return Session.Login.Operator.Features.GetBool("TorvavexBokStrona");
        }

        /// <summary>
        /// Chooses one source list from the flag: with IsAllClients set, SelectedClients is
        /// ignored, otherwise ClientList is ignored. Meters come from the billing module's
        /// per-customer index in the parameters' session.
        /// </summary>
        private object CreateInvoicesWithParams(InvoicesForWebClientsParams p)
        {
            List<B_Licznik> LicznikiList = new List<B_Licznik>();

            if (p.IsAllClients)
            {
                foreach (Kontrahent klient in p.ClientList)
                {
                    // The identity Select only turns the per-customer sub-table into a typed
                    // sequence that AddRange accepts.
                    LicznikiList.AddRange(p.Session.GetBilling().B_Liczniki.WgKontrahent[klient].Select((licznik) => licznik));
                }
            }
            else
            {
                foreach (Kontrahent klient in p.SelectedClients)
                {
                    LicznikiList.AddRange(p.Session.GetBilling().B_Liczniki.WgKontrahent[klient].Select((licznik) => licznik));
                }
            }

            // Stores the meter array in the parameters' context before the second form is
            // requested.
            p.Context.Set(LicznikiList.ToArray());

            // The lambda captures LicznikiList, so billing later uses exactly the meters gathered
            // above.
            return QueryContextInformation.Create<FakturyMasoweWrapper>((wrapper) => FakturujWorker(LicznikiList, wrapper, p.Session));
        }

        /// <summary>
        /// Runs the bulk billing in a new session from the caller's login, and saves it before any
        /// series change. sess remains the caller's session and is used for the series change, the
        /// configuration read and the optional upload.
        /// </summary>
        private object FakturujWorker(List<B_Licznik> licznikiDoFakturowania, FakturyMasoweWrapper p, Session sess)
        {
            using Session s = sess.Login.CreateSession(false, false);
            // The worker receives meters, session and form parameters before Work, and writes its
            // results into s.
            B_LicznikFakturowanieMasoweWorker worker = new B_LicznikFakturowanieMasoweWorker()
            {
                Liczniki = licznikiDoFakturowania.ToArray(),
                Sesja = s,
                Par = p.FakturwanieMasoweParams
            };
            worker.Work();
            // Must come before ZmienSerie, which opens new sessions from the login and reads
            // stored data rather than this session's unsaved changes.
            s.Save();
            // The document date from the billing form decides which invoices receive the new
            // series.
            ZmienSerie(licznikiDoFakturowania, p.FakturwanieMasoweParams.DataDokumentu, sess, p.SeriaFaktury);
            MessageBoxInformation result = new MessageBoxInformation("Informacja", "Fakturowanie klientów Web zakończone");

            EnovaConfig enovaConfig = new EnovaConfig(sess);

            if (enovaConfig.UpdateInvoicesAfterGenerate)
            {
                // The upload worker gets an empty context cloned around the caller's session, not
                // around the billing session.
                UploadInvoiceWorker uploadWorker = new UploadInvoiceWorker(Context.Empty.Clone(sess));
                uploadWorker.InvoiceUploadAction();
            }

            return result;
        }

        /// <summary>
        /// Works in two saved passes. First, for each meter, it takes the customer's documents
        /// dated on data whose definition matches FV and picks the one with the latest operation
        /// date. That document goes back to the buffer state, gets the series, and its Guid is
        /// collected. A second session then approves each collected document. Example: two meters
        /// of one customer pick the same newest invoice twice, so its Guid is listed twice and it
        /// is approved twice. Always returns null.
        /// </summary>
        private object ZmienSerie(List<B_Licznik> liczniki, DateTime data, Session MainSession, string seria)
        {
            List<Guid> listaIdentyfikatorowFaktur = new List<Guid>();

            using (var s = MainSession.Login.CreateSession(false, false))
            {
                // Changes made through the transaction count only after CommitUI, and are stored
                // only by the Save that follows.
                using (var tx = s.Logout(true))
                {
                    var handlowyModule = s.GetHandel();

                    foreach (var lic in liczniki)
                    {
                        SubTable dokumenty = handlowyModule.DokHandlowe.WgKontrahent[lic.Kontrahent];
                        // The date is compared as the short date string of data.Date, so any time
                        // part of data has no effect.
                        dokumenty = dokumenty[new FieldCondition.Equal("Data", data.Date.ToShortDateString())];
                        dokumenty = dokumenty[new FieldCondition.Like("Definicja", "FV")];
                        if (dokumenty.Count > 0)
                        {
                            var list = dokumenty.ToArray<DokumentHandlowy>().ToList();
                            // Newest operation date first. FirstOrDefault cannot yield null here,
                            // because Count > 0 was checked.
                            list = list.OrderByDescending((o) => o.DataOperacji).ToList();
                            var dokument = list.FirstOrDefault();
                            // The document goes back to the buffer state before its series
                            // changes; the second pass approves it again.
                            dokument.Stan = StanDokumentuHandlowego.Bufor;
                            dokument.Seria = seria;
                            listaIdentyfikatorowFaktur.Add(dokument.Guid);
                        }
                    }
                    tx.CommitUI();
                }
                s.Save();
            }
            using (var s = MainSession.Login.CreateSession(false, false))
            {
                using (var tx = s.Logout(true))
                {
                    var handlowyModule = s.GetHandel();
                    foreach (var item in listaIdentyfikatorowFaktur)
                    {
                        // Looks each collected Guid up across the whole customer index, not per
                        // customer.
                        SubTable dokumenty = handlowyModule.DokHandlowe.WgKontrahent;
                        dokumenty = dokumenty[new FieldCondition.Equal("Guid", item)];
                        foreach (DokumentHandlowy dokument in dokumenty)
                        {
                            dokument.Stan = StanDokumentuHandlowego.Zatwierdzony;
                        }
                    }
                    tx.CommitUI();
                }
                s.Save();
            }
            return null;
        }
    }
}
