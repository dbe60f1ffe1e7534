/*
 * Sends a test e-mail, built from the log file, to every address on the stored mail list and
 * reports the outcome as a MessageBoxInformation. The constructor reads the SMTP server, port,
 * login, password and SSL flag from EnovaConfig once and keeps them in a shared SmtpClient. A
 * settings change therefore takes effect only for a newly created MailClient.
 */
using PriveTec.ZK.StronaInternetowa.Config;
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;

using System;
using System.Net.Mail;
using System.Net;

using PriveTec.ZK.StronaInternetowa.Tools;
using Soneta.Business.UI;
using Soneta.Tools;
using Soneta.Handel;
using Soneta.Business.Db;

namespace PriveTec.ZK.StronaInternetowa.Mail {
    public class MailClient {
        public SmtpClient SmtpClient;
        EnovaConfig enovaConfig;
        Session session;

        public string MailBody;
        public LogDoPliku LogToFile = new LogDoPliku();
        public MailClient(Session session) {
            enovaConfig = new EnovaConfig(session);
            SmtpClient = new SmtpClient(enovaConfig.EmailServer, enovaConfig.EmailPort);
            SmtpClient.Credentials = new NetworkCredential(enovaConfig.EmailLogin, enovaConfig.EmailPassword);
            SmtpClient.EnableSsl = enovaConfig.EmailSSL;

            this.session = session;
        }

        /// <summary>
        /// Returns a message box describing the result, or null when reading the log or the list
        /// throws.
        /// </summary>
        public object SendLogMessage() {
            try {
                MailBody = LogToFile.OdczytajZawartoscPliku();

                var mailList = new MailList(session);
                bool blad = false;

                // Each call to GetListAdresMailToSend reloads the addresses from storage, so the
                // list is read twice here.
                if (mailList.GetListAdresMailToSend().Count != 0) {
                    foreach (var adresMail in mailList.GetListAdresMailToSend()) {
                        // Failures are caught per address, so one bad recipient does not stop the
                        // others. blad then switches the result to the partial-failure message.
                        try {
                            MailMessage mailMessage = new MailMessage(enovaConfig.EmailLogin, adresMail);
                            mailMessage.Subject = "Wiadomość testowa";
                            // The sender is the SMTP login address, and the log text follows the
                            // fixed first line.
                            mailMessage.Body = "Ustawienia w Enova zostały skonfigurowane prawidłowo\n" + MailBody;
                            SmtpClient.Send(mailMessage);
                        } catch {
                            blad = true;
                            EnovaLog.SaveToEnovaLog("Wiadomosc nie zostala wyslana na ponizszy adres mail\n" + adresMail);
                        }
                    }

                    if (!blad)
                        return new MessageBoxInformation("Informacja", "Wiadomość testowa została wysłana, sprawdź pocztę elektroniczną.");
                    if (blad)
                        return new MessageBoxInformation("Informacja", "Nie udalo się wysłać wszytskich maili.\nWięcej informacji w Logu.");
                } else
                    return new MessageBoxInformation("Informacja", "Lista maili jest pusta");
            } catch (Exception ex) {
                EnovaLog.SaveToEnovaLog(ex);
            }
            
            return null;
        }

        public object SendEmail(ErrorStats errorStats) {
            MailMessage mailMessage = new MailMessage(enovaConfig.EmailLogin, enovaConfig.EmailLogin);
            return null;
        }
    }
}
