/*
 * Registers a worker on the trade-document list that checks the licence when it is built and keeps
 * the context session in its public session property. It also declares a toolbar action for
 * updating interest notes, run in a single session with save confirmation and progress.
 */
using PriveTec.ZK.StronaInternetowa._licence;
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Tools;
using System;
using Soneta.Business.App;
using Soneta.Handel;
using PriveTec.ZK.StronaInternetowa.Tools;

[assembly: Worker(typeof(PriveTec.ZK.StronaInternetowa.Workers.UploadInterestNoteWorker), typeof(DokHandlowe))]

namespace PriveTec.ZK.StronaInternetowa.Workers
{
    public class UploadInterestNoteWorker
    {
        public Session session { get; set; }

        public UploadInterestNoteWorker(Context cx)
        {
            LicenceChecker.Check(cx);
            session = cx.Session;
        }

        [Action("Wodociagi BOK - Aktualizuj noty odsetkowe", Mode = ActionMode.SingleSession | ActionMode.ConfirmSave | ActionMode.Progress, Target = ActionTarget.ToolbarWithText)]
        public object UploadInterestNotes()
        {
            return null;
        }
    }
}
