/*
 * Moves the e-mail address list between its JSON form in storage and AdresMail objects. Loading
 * reads the stored text through ToolsView, deserializes it into JsonAdresMail records and maps
 * each JMail onto a new AdresMail bound to the session. Saving maps the other way, serializes the
 * list and writes it through ToolsView.SaveJson.
 */
using System.Collections.Generic;
using PriveTec.ZK.StronaInternetowa.Config;
using PriveTec.ZK.StronaInternetowa.Model;
using Newtonsoft.Json;
using Soneta.Business;

namespace PriveTec.ZK.StronaInternetowa.Mail.View {
    public class JsonAdresMail {
        /// <summary>
        /// DataContractJsonSerializer, which ToolsView uses, does not read this attribute and keys
        /// by property name. That name is also JMail.
        /// </summary>
        [JsonProperty("JMail")]
        public string JMail { get; set; }

        public static List<AdresMail> GetListAdresMail(Session session) {
            List<JsonAdresMail> JsonAdresMailList = GetListJsonAdresMail(session);
            return MappingJsonAdresMailToAdresMail(JsonAdresMailList, session);
        }

        public static List<JsonAdresMail> GetListJsonAdresMail(Session session) {            
            // A missing or unreadable file yields an empty string, which deserializes to an empty
            // list.
            string ByteNotation = ToolsView.GetByteNotationFromJsonFile(session, ConnectionSettings.ErpAdresMail.AdresMail);
            return ToolsView.DeserializerJson<JsonAdresMail>(ByteNotation);
        }

        public static string SaveListAdresMail(List<AdresMail> ListAdresMail, Session session) {
            List<JsonAdresMail> ListJsonAdresMail = MappingAdresMailToJsonAdresMail(ListAdresMail);
            string JsonFileByteNotation = ToolsView.SerializeJson<JsonAdresMail>(ListJsonAdresMail);
            
            // Returns Zapisano on success and Błąd zapisu when the write throws.
            return (ToolsView.SaveJson(session, JsonFileByteNotation, ConnectionSettings.ErpAdresMail.AdresMail)) ? "Zapisano" : "Błąd zapisu";
        }

        public static List<AdresMail> MappingJsonAdresMailToAdresMail(List<JsonAdresMail> ListJsonAdresMail, Session session) {
            List<AdresMail> ListAdresMail = new List<AdresMail>();
            foreach (var adresMail in ListJsonAdresMail) {
                ListAdresMail.Add(new AdresMail(session) {
                    Mail = adresMail.JMail                    
                });
            }
            return ListAdresMail;
        }

        static List<JsonAdresMail> MappingAdresMailToJsonAdresMail(List<AdresMail> ListAdresMail) {
            List<JsonAdresMail> ListJsonAdresMail = new List<JsonAdresMail>();
            foreach (var adresMail in ListAdresMail) {
                ListJsonAdresMail.Add(new JsonAdresMail {
                    JMail = adresMail.Mail
                });
            }
            return ListJsonAdresMail;
        }
    }
}
