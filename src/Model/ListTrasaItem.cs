/*
 * Wraps a B_Trasa for a picker. An item with no B_Trasa shows as empty text; otherwise it shows
 * the code and name separated by a space.
 */
using Infotelecom.Billing;
using Soneta.Business;

namespace PriveTec.ZK.StronaInternetowa.Model
{
    public class ListTrasaItem
    {
        public ListTrasaItem()
        {
        }

        public B_Trasa Trasa { get; set; }
        public string KodTrasy { get => Trasa?.Kod; }
        public string Nazwa { get => Trasa?.Nazwa; }

        public override string ToString()
        {
            if (Trasa == null)
                return "";
            else
                return KodTrasy + " " + Nazwa;
        }
    }
}
