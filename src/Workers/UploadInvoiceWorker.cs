/*
 * Works customer by customer for every customer whose web-client feature is true. Documents dated
 * on or after the customer's registration-date feature are read again in a separate session named
 * SynchronizatorZK. Each one without the sent flag goes to InvoiceManager.UploadInvoice, and the
 * accepted ones are posted to the API as one batch. Only after a successful post does another
 * named session set the flag. Each customer's step runs inside a database connection transaction
 * that is committed at its end.
 */
using PriveTec.ZK.StronaInternetowa._licence;
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Tools;
using System;
using System.Collections.Generic;
using Soneta.Business.App;
using Soneta.Handel;
using PriveTec.ZK.StronaInternetowa.Tools;
using PriveTec.ZK.StronaInternetowa.Config;
using Soneta.Business.UI;
using Soneta.Types;
using Soneta.Handel.Reports;
using Soneta.Core;
using Soneta.Kasa;
using Infotelecom.Billing;
using Soneta.Business.Db;
using PriveTec.ZK.StronaInternetowa.Model.JSON;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.UploadInvoiceWorker), typeof(DokHandlowe))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    /// <summary>
    /// Sends to the portal invoices of customers flagged TorvavexBokKlientWeb that were not yet marked
    /// as sent.
    /// </summary>
    public class UploadInvoiceWorker
    {
        private Session Session { get; }
        private LogDoPliku LogDoPliku = new LogDoPliku();

        public UploadInvoiceWorker(Context cx)
        {
            LicenceChecker.Check(cx);
            Session = cx.Session;
        }

        /// <summary>
        /// Any exception ends the whole run: it is logged to the file and the platform log and
        /// rethrown, so later customers are skipped. The failing customer's connection transaction
        /// is disposed without Commit.
        /// </summary>
        private object InvoiceUpload()
        {
            try
            {
                LogDoPliku.WriteLine($"Roczpoczynam synchronizację faktur");
                SubTable kontrahenci = Session.GetCRM().Kontrahenci.WgKodu;
                // Keeps only customers whose boolean web-client feature equals true.
                kontrahenci = kontrahenci[new FieldCondition.Equal("Features.TorvavexBokKlientWeb", true)];
                APIClient apiClient = new APIClient(Session);
                InvoiceManager invoiceManager = new InvoiceManager(Session);
                List<DokumentHandlowy> listaFaktur = new List<DokumentHandlowy>();
                foreach (Kontrahent kontrahent in kontrahenci)
                {
                    LogDoPliku.WriteLine($"Synchronizuje klienta {kontrahent}");
                    SubTable<DokumentHandlowy> dokHandlowe = Session.GetHandel().DokHandlowe.WgKontrahent[kontrahent];
                    // The registration date is an inclusive lower bound on the document date.
                    dokHandlowe = dokHandlowe[new FieldCondition.GreaterEqual("Data", kontrahent.Features.GetDate("TorvavexBokDataRejestracji"))];
                    using (var SConnection = Session.Login.Database.OpenConnectionWithTransaction())
                    {
                        using (var Ses = Session.Login.CreateSession(true, false, "SynchronizatorZK"))
                        {
                            foreach (DokumentHandlowy obj in dokHandlowe)
                            {
                                // Each document is read again by ID in the named session, and the
                                // sent flag is checked on that copy.
                                var doc = Ses.GetHandel().DokHandlowe[obj.ID];
                                if (!doc.Features.GetBool("ErptBokWyslanaFTP"))
                                {
                                    LogDoPliku.WriteLine($"Wysyłam fakturę {doc.NumerPelnyZapisany} na FTP");
                                    if (invoiceManager.UploadInvoice(doc))
                                    {
                                        // The list keeps the outer-session object; the API post
                                        // receives it, and the marking session finds it again by
                                        // ID.
                                        listaFaktur.Add(obj);
                                    }
                                }
                            }
                        }
                        LogDoPliku.WriteLine($"Liczba faktur do synchronizacji {listaFaktur.Count}");
                        if (listaFaktur.Count > 0)
                        {
                            LogDoPliku.WriteLine($"Wysyłam faktruy klienta {kontrahent}");
                            // Blocks on the post. On false nothing is flagged, so the next run
                            // sends the same invoices again.
                            var success = apiClient.InvoicesPostAsync(listaFaktur, kontrahent.Kod).Result;
                            if (success)
                            {
                                using (Session Ses = Session.Login.CreateSession(false, false, "SynchronizatorZK"))
                                {
                                    foreach (var obj in listaFaktur)
                                    {
                                        var doc = Ses.GetHandel().DokHandlowe[obj.ID];
                                        // Each flag is committed in its own transaction; the Save
                                        // after the loop stores them all.
                                        using (ITransaction tx = Ses.Logout(true))
                                        {
                                            doc.Features["ErptBokWyslanaFTP"] = true;
                                            tx.Commit();
                                        }
                                    }
                                    Ses.Save();
                                }
                            }
                        }
                        // Cleared per customer so that each post carries only that customer's
                        // invoices.
                        listaFaktur.Clear();
                        SConnection.Commit();
                    }
                }
                LogDoPliku.WriteLine("Zaktualizowano faktury na stronie WWW");
                return new MessageBoxInformation("Informacja", $"Zaktualizowano faktury na stronie WWW");
            }
            catch (Exception e)
            {
                LogDoPliku.SaveEnovaError(e, true);
                Tools.EnovaLog.SaveToEnovaLog(e);
                throw;
            }
        }

        [Action("Wodociagi BOK - Aktualizuj faktury na stronie", Mode = ActionMode.SingleSession | ActionMode.ConfirmSave | ActionMode.Progress, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.TWO_PAPERS_TEAL)]
        public object InvoiceUploadAction()
        {
            EnovaConfig enovaConfig = new EnovaConfig(Session);
            // The result of InvoiceUpload is discarded, and the final message does not depend on
            // it.
            InvoiceUpload();

            // Settlements are chained only when configured and when the current session is not
            // named SynchronizatorZK, the name this worker gives its own sessions.
            if (enovaConfig.UpdateSettlementsAfterInvoiceUpload && Session.Name != "SynchronizatorZK")
            {
                UploadSettlementsWorker uploadWorker = new UploadSettlementsWorker(Context.Empty.Clone(Session));
                uploadWorker.UploadSettlements();
            }

            return new MessageBoxInformation("Informacja", "Faktury i rozrachunki zostały zaktualizowane na stronie WWW");
        }

        /// <summary>
        /// True when an attachment is named as the stored full number with slashes replaced by
        /// underscores, plus .pdf. For example, FV/12/A matches FV_12_A.pdf.
        /// </summary>
        public bool AttatchmentPresent(DokumentHandlowy dokument)
        {
            foreach (Attachment item in dokument.Attachments)
            {
                if (item.Name == dokument.NumerPelnyZapisany.Replace('/', '_') + ".pdf")
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsVisibleInvoiceUploadAction()
        {
            return Session.Login.Operator.Features.GetBool("TorvavexBokStronaAdmin");
        }
    }
}
