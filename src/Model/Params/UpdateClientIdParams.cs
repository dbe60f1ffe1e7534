/*
 * Form parameters that search for clients whose TorvavexBokKlientWebMail feature equals an e-mail
 * address, with a registration date that defaults to today. When the context holds a Kontrahent
 * whose feature is filled, the constructor takes that address and runs Szukaj at once, so the form
 * opens with the matching clients listed.
 */
using Soneta.Business;
using Soneta.CRM;
using Soneta.Types;

namespace PriveTec.ZK.StronaInternetowa.Model.Params
{
    public class UpdateClientIdParams : ContextBase
    {
        public UpdateClientIdParams(Context cx) : base(cx)
        {
            if (this.Context.Get<Kontrahent>(out var kontrahent))
            {
                if (!string.IsNullOrEmpty(kontrahent.Features.GetString("TorvavexBokKlientWebMail")))
                {
                    // Assigns the field directly, bypassing the Email setter and its OnChanged.
                    _Email = kontrahent.Features.GetString("TorvavexBokKlientWebMail");
                    this.Szukaj();
                }
            }
        }

        private string _Email;
        public string Email
        {
            get => _Email;
            set
            {
                _Email = value;
                OnChanged();
            }
        }

        private Kontrahent[] _Kontrahenci;
        public Kontrahent[] Kontrahenci
        {
            get => _Kontrahenci;
            set
            {
                _Kontrahenci = value;
                OnChanged();
            }
        }

        private Date _DataRejestracji = Date.Today;
        public Date DataRejestracji
        {
            get => _DataRejestracji;
            set
            {
                _DataRejestracji = value;
                OnChanged();
            }
        }



        public void Szukaj()
        {
            SubTable SubKontrahenci = CRMModule.GetInstance(Session).Kontrahenci.WgNazwy;
            // Exact match on the feature value; results follow the name index, and the Kontrahenci
            // setter raises OnChanged.
            SubKontrahenci = SubKontrahenci[new Soneta.Business.FieldCondition.Equal("Features.TorvavexBokKlientWebMail", _Email)];
            Kontrahenci = SubKontrahenci.ToArray<Kontrahent>();
        }
    }
}
