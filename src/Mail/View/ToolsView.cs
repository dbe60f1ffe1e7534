/*
 * Stores the e-mail address list as JSON text in the login's storage provider and converts it to
 * and from typed lists with DataContractJsonSerializer. Paths are resolved from a
 * ConnectionSettings.ErpAdresMail value, and only AdresMail maps to a path. Reading swallows any
 * exception and returns an empty string, which DeserializerJson turns into an empty list. Writing
 * reports a failure as false.
 */
using PriveTec.ZK.StronaInternetowa.Model;
using Soneta.Business;
using Soneta.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PriveTec.ZK.StronaInternetowa.Mail.View {
    public class ToolsView {
        static string FilePathJsonInEnova => "ustawieniaPRIDAREX/ConfAdresMail_List_JSON";

        public static string TemporaryDirectory {
            get {
                // Expands %appdata% and creates the AdresMailTemp folder on first access, so the
                // returned path exists.
                var path = Environment.ExpandEnvironmentVariables(@"%appdata%/AdresMailTemp");

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        public static string SerializeJson<T>(List<T> ListaT) {
            var ser = new DataContractJsonSerializer(typeof(List<T>));
            var stream = new MemoryStream();
            ser.WriteObject(stream, ListaT);
            // The stream is rewound so the reader starts at the JSON that was just written.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            string s = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            return s;
        }

        public static bool SaveJson(Session session, string JsonFileByteNotation, ConnectionSettings.ErpAdresMail EnumAdresMail) {
            try {
                IStorageProvider storageProvider = session.Login.StorageProvider;
                IStorageContext context = null;

                // Writes go to the context named Wszyscy operatorzy. If no context has that name,
                // context stays null when it is passed to GetStreamWriter.
                foreach (IStorageContext storageContext in storageProvider.GetContexts(false)) {
                    if (storageContext.Name == "Wszyscy operatorzy") {
                        context = storageContext;
                        break;
                    }
                }

                Stream stream = storageProvider.GetStreamWriter(GetJsonFilePath(EnumAdresMail), context);

                {
                    using (StreamWriter streamWriter = new StreamWriter(stream)) {
                        streamWriter.Write(JsonFileByteNotation);
                    }
                }
            } catch {
                return false;
            }
            return true;
        }

        public static string GetJsonFilePath(ConnectionSettings.ErpAdresMail EnumAdresMail) {
            if (EnumAdresMail == ConnectionSettings.ErpAdresMail.AdresMail)
                return FilePathJsonInEnova;
            // Any other enum value yields an empty path.
            return "";
        }

        public static string GetByteNotationFromJsonFile(Session session, ConnectionSettings.ErpAdresMail EnumAdresMail) {
            string JsonFileByteNotation = "";
            try {
                // Sets the provider mode, which is global, to Encrypted before reading.
                FileStorageProvider.Mode = FileStorageMode.Encrypted;
                IStorageProvider storage = session.Login.StorageProvider;
                Stream stream = storage.GetStreamReader(GetJsonFilePath(EnumAdresMail));
                
                {
                    using (StreamReader streamReader = new StreamReader(stream)) {
                        JsonFileByteNotation = streamReader.ReadToEnd();
                    }
                }
            } catch (Exception) {
            }
            
            return JsonFileByteNotation;
        }

        public static List<T> DeserializerJson<T>(string JsonFileByteNotation) {
            List<T> ListT = new List<T>();

            if (string.IsNullOrEmpty(JsonFileByteNotation))
                return ListT;
            
            // The text is encoded as UTF-16 before deserializing. An empty or null string has
            // already returned an empty list above.
            using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(JsonFileByteNotation))) {
                var ser = new DataContractJsonSerializer(typeof(List<T>));
                ListT = (List<T>)ser.ReadObject(ms);
            }

            return ListT;
        }
    }
}
