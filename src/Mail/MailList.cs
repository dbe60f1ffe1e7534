/*
 * Turns the stored e-mail address list into plain strings for sending. JsonAdresMail loads the
 * list from storage, and each entry's ToString gives its address, or the AdresMail type name when
 * the address is empty.
 */
using PriveTec.ZK.StronaInternetowa.Mail.View;
using Soneta.Business;
using System.Collections.Generic;


namespace PriveTec.ZK.StronaInternetowa.Mail {
    public class MailList {
        Session Session { get; set; }

        public MailList(Session session) {
            Session = session;
        }
        public List<string> GetListAdresMailToSend() {
            var ListaAdresMail = JsonAdresMail.GetListAdresMail(Session);

            List<string> ListaStr = new List<string>();

            foreach (var adresMail in ListaAdresMail) {
                ListaStr.Add(adresMail.ToString());
            }

            return ListaStr;
        }        
    }
}
