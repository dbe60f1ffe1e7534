/*
 * Context object for a bulk-invoicing form. It carries the chosen invoice series, which defaults
 * to "01", and the worker's parameters created from the same context. It also lists the series
 * available for the document definition with symbol "FV".
 */
using Infotelecom.Billing;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using Soneta.Tools;
using Soneta.Types;

namespace PriveTec.ZK.StronaInternetowa.Model
{
    class FakturyMasoweWrapper : ContextBase
    {
        public string SeriaFaktury { get; set; } ="01";
        public FakturyMasoweWrapper(Context cx)
: base(cx)
        {
           FakturwanieMasoweParams = new B_LicznikFakturowanieMasoweWorker.B_LicznikFakturowanieMasoweParams(cx);
        }
        public B_LicznikFakturowanieMasoweWorker.B_LicznikFakturowanieMasoweParams FakturwanieMasoweParams { get; set; }

        public object GetListSeriaFaktury()
        {
            HandelModule module = StaticsHandelModule.GetHandel(Session);
            return module.DefDokHandlowych.WgSymbolu["FV"].GetListSeria();
        }
    }
}
