/*
 * Wraps one e-mail address as an editable row bound to a session. Setting Mail notifies the
 * session through InvokeChanged. On commit the address must contain '@'; the stored list is then
 * loaded and written back through JsonAdresMail, and ConnectionSettings.SaveToXmlStaticAdresyEmail
 * is called.
 */
using System;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.UI;
using PriveTec.ZK.StronaInternetowa.Model;
using System.Collections.Generic;

namespace PriveTec.ZK.StronaInternetowa.Mail.View {

    public class AdresMail : ISessionable, ICommittable {
        private Session session;

        public AdresMail(Session session) {
            this.session = session;
        }

        private string _mail;
        public string Mail {
            get {
                return _mail;
            }
            // Every assignment raises a session change, including the assignments made while the
            // stored list is mapped into objects.
            set {
                _mail = value;                
                RefreshSession();
            }
        }


        public Session Session {
            get {
                return session;
            }
        }

        public object OnCommitting(Context cx) {
            if (!this.Mail.Contains('@')) {
                throw new Exception("Podana przez Ciebie wartość nie jest adresem email");
            }

            List<AdresMail> JsonAdresowMailList = JsonAdresMail.GetListAdresMail(session);
            JsonAdresMail.SaveListAdresMail(JsonAdresowMailList, session);

            string Message = ConnectionSettings.SaveToXmlStaticAdresyEmail(cx);
            // The save helper reports success with the text Zapisano, which maps to null. Any
            // other text is returned to the caller.
            return (Message == "Zapisano") ? null : Message;
        }

        public object OnCommitted(Context cx) {
            return null;
        }

        private void RefreshSession() {
            if (session != null)
                session.InvokeChanged();
        }

        public override string ToString() {
            if (!string.IsNullOrEmpty(this.Mail))
                return this.Mail;
            else
                return base.ToString();
        }
    }
}
