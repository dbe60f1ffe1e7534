/*
 * Wraps a website's REST API for the business session, turning contractors, trade documents,
 * settlement indices and readings into JSON models and sending them over HTTP. The constructor
 * reads the site address and access token from the session's configuration once, and every method
 * then uses the one shared HttpClient, which carries that bearer token. Each method blocks for
 * RequestDelay before its request and issues exactly one call under the stored address. Results
 * come back in three forms: a bool for writes, a deserialized list for reads, or a status name for
 * user activation. Failures either return false after logging the status, or throw from
 * EnsureSuccessStatusCode, and most catch blocks log to EnovaLog before rethrowing.
 */
using Newtonsoft.Json;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Types;
using PriveTec.ZK.StronaInternetowa.Config;
using PriveTec.ZK.StronaInternetowa.Model.JSON;
using PriveTec.ZK.StronaInternetowa.Tools;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Soneta.Business;
using Soneta.Kasa;
using System.Collections.Immutable;

namespace PriveTec.ZK.StronaInternetowa.Model
{
  /// <summary>
  /// One instance holds one HttpClient and one file log, and every method reuses them, so the token
  /// and address fixed at construction apply to all later calls.
  /// </summary>
  public class APIClient
  {
    // Obiekt konfiguracji, zawierający klucz dostępu
    private readonly EnovaConfig config;
    // Obiekt klienta HTTP do wykonywania zapytań do API
    private readonly HttpClient httpClient;

    private readonly string AdresStrony;
    /// <summary>
    /// Pause in milliseconds passed to Thread.Sleep at the start of every method; 1000 means one
    /// second.
    /// </summary>
    private const int RequestDelay = 1000;
    /// <summary>
    /// File log that receives the response status and body when a request fails, and in
    /// UploadInvoiceAsync a line before every send.
    /// </summary>
    private LogDoPliku LogDoPliku { get; set; } = new LogDoPliku();

    // Konstruktor klasy APIClient
    public APIClient(Session Session)
    {
      // Ustawienie protokołu TLS 1.2 dla ServicePointManager
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
      // Tworzenie obiektu konfiguracji na podstawie sesji
      config = new PriveTec.ZK.StronaInternetowa.Config.EnovaConfig(Session);
      // Read once here, so a change to the configured address after construction is not seen by
      // this instance.
      AdresStrony = config.AdresStronyInternetowej;
      // Tworzenie obiektu klienta HTTP
      httpClient = new HttpClient();
      // Ustawienie nagłówka autoryzacji z kluczem dostępu
      httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + config.AccessToken);
      
    }
    
    /// <summary>
    /// Returns the name of the response status, e.g. "OK" for 200 or "NotFound" for 404, instead of
    /// a bool. A non-success status does not throw here, so the caller must compare the string;
    /// only exceptions are logged and rethrown.
    /// </summary>
    public async Task<string> UserActivationAsync(Kontrahent kontrahent, string Email)
    {
      try
      {
        // Thread.Sleep blocks the calling thread for RequestDelay milliseconds before every request,
        // so each call to this client costs at least one second even when the server answers at
        // once; it spaces requests out rather than limiting how long a request may take.
        Thread.Sleep(RequestDelay);
        // The client model is built from the contractor's Kod and the given e-mail.
        PriveTec.ZK.StronaInternetowa.Model.JSON.Client user = new Model.JSON.Client(kontrahent.Kod, Email);
        // The virtual account number comes from the "TorvavexBokRachWirt" feature of the contractor
        // and is sent together with the code and e-mail.
        user.NrRachunkuWirt = kontrahent.Features.GetString("TorvavexBokRachWirt");
        // StringContent created without a media type is sent as text/plain in UTF-8; every JSON
        // body in this class is sent this way.
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/weryfikacja", new StringContent(Model.JSON.JsonConverter.ToJson(user))).ConfigureAwait(false);

        return response.StatusCode.ToString();
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }
    
    /// <summary>
    /// Reads the site's client list. EnsureSuccessStatusCode turns any non-2xx status into an
    /// HttpRequestException, which the catch logs and rethrows.
    /// </summary>
    public async Task<List<Model.JSON.User>> GetUsersAsync()
    {
      try
      {
        Thread.Sleep(RequestDelay);
        HttpResponseMessage response = await httpClient.GetAsync(AdresStrony + "/api/klienci").ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // A body of JSON null deserializes to null rather than an empty list, so callers see null
        // in that case.
        return JsonConvert.DeserializeObject<List<PriveTec.ZK.StronaInternetowa.Model.JSON.User>>(responseBody);
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }
    /// <summary>
    /// Sends the PDF bytes as one multipart form part, addressed by the invoice contractor's code
    /// in the path. Returns true on 2xx and false otherwise. A null byte array or a document
    /// without a contractor throws inside the try and is logged and rethrown.
    /// </summary>
    public async Task<bool> UploadInvoiceAsync(DokumentHandlowy Invoice, byte[] InvoicePDF, string fileName)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        // Logged before the request, so the file log records every attempt and not only failures.
        LogDoPliku.WriteLine($"Wysyłanie faktury {Invoice}");
        MultipartFormDataContent form = new MultipartFormDataContent();
        var fileContent = new ByteArrayContent(InvoicePDF, 0, InvoicePDF.Length);

        // The part is named "plik_bit" and carries fileName as the file name in its content
        // disposition.
        form.Add(fileContent, "plik_bit", fileName);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/faktury/plik/" + Invoice.Kontrahent.Kod, form).ConfigureAwait(false);
        
        
        
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          // On failure the status goes to both logs, but the response body goes only to the file
          // log, unlike the other bool methods.
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
          string message = response.Content.ReadAsStringAsync().Result;
          LogDoPliku.WriteLine(message);
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }

    /// <summary>
    /// Has no try/catch, so network or serialization exceptions reach the caller without being
    /// logged. A non-success status is logged with its body to both logs, and false is returned.
    /// </summary>
    public async Task<bool> ChangeClient(string email, string code)
    {
      Thread.Sleep(RequestDelay);
      PriveTec.ZK.StronaInternetowa.Model.JSON.Client client = new PriveTec.ZK.StronaInternetowa.Model.JSON.Client(code, email);
      HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/przenies-klienta", new StringContent(Model.JSON.JsonConverter.ToJson(client))).ConfigureAwait(false);
      if (response.IsSuccessStatusCode)
      {
        return true;
      }
      else
      {
        EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
        LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
        string message = response.Content.ReadAsStringAsync().Result;
        LogDoPliku.WriteLine(message);
        EnovaLog.SaveToEnovaLog(message);
        return false;
      }
    }

    /// <summary>
    /// Posts one trade document converted to the Invoice model; InvoicePutAsync sends the same
    /// payload with PUT to the same path.
    /// </summary>
    public async Task<bool> InvoicePostAsync(DokumentHandlowy document)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        PriveTec.ZK.StronaInternetowa.Model.JSON.Invoice invoice = new Model.JSON.Invoice(document);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/faktury", new StringContent(Model.JSON.JsonConverter.ToJson(invoice))).ConfigureAwait(false);
        
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
          string message = response.Content.ReadAsStringAsync().Result;
          LogDoPliku.WriteLine(message);
          EnovaLog.SaveToEnovaLog(message);
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }
    
    /// <summary>
    /// Reads balances for all clients from the site; it throws on a non-2xx status after logging,
    /// like GetUsersAsync.
    /// </summary>
    public async Task<List<Model.JSON.Balance>> GetUserBalancesAsync()
    {
      try
      {
        Thread.Sleep(RequestDelay);
        HttpResponseMessage response = await httpClient.GetAsync(AdresStrony + "/api/klienci-saldo").ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonConvert.DeserializeObject<List<PriveTec.ZK.StronaInternetowa.Model.JSON.Balance>>(responseBody);
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }
    /// <summary>
    /// Returns null, not an exception, when the body cannot be deserialized into settlements, after
    /// logging the error; a non-success status still throws. Callers must therefore handle null.
    /// </summary>
    public async Task<List<Settlement>> GetSettlementsAsync(string code)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        HttpResponseMessage response = await httpClient.GetAsync(AdresStrony + "/api/rozrachunki/klient/"+code).ConfigureAwait(false);
        // A failing status throws here, before the inner try, so it reaches the outer catch and is
        // rethrown rather than turned into null.
        response.EnsureSuccessStatusCode();
        string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        try
        {
          return JsonConvert.DeserializeObject<List<Settlement>>(responseBody);
        }
        catch (Exception ex) { EnovaLog.SaveToEnovaLog(ex); return null; }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
    }

    /// <summary>
    /// Builds a Balance from the amount and the contractor's Kod, so each call updates one
    /// contractor's balance on the site.
    /// </summary>
    public async Task<bool> BalanceUpdateAsync(decimal balance, Soneta.CRM.Kontrahent client)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        Model.JSON.Balance UserBalance = new Model.JSON.Balance(balance, client.Kod);

        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/saldo", new StringContent(Model.JSON.JsonConverter.ToJson(UserBalance))).ConfigureAwait(false);
        
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
          string message = response.Content.ReadAsStringAsync().Result;
          LogDoPliku.WriteLine(message);
          EnovaLog.SaveToEnovaLog(message);
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }

    /// <summary>
    /// Same conversion and failure handling as InvoicePostAsync, but sent with PUT.
    /// </summary>
    public async Task<bool> InvoicePutAsync(DokumentHandlowy document)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        PriveTec.ZK.StronaInternetowa.Model.JSON.Invoice invoice = new Model.JSON.Invoice(document);
        HttpResponseMessage response = await httpClient.PutAsync(AdresStrony + "/api/faktury", new StringContent(Model.JSON.JsonConverter.ToJson(invoice))).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
          string message = response.Content.ReadAsStringAsync().Result;
          LogDoPliku.WriteLine(message);
          EnovaLog.SaveToEnovaLog(message);
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }
    /// <summary>
    /// Asks the site to remove the settlements of one client. The request is a POST with an empty
    /// body to the client's settlement path plus "/usun", the same path GetSettlementsAsync reads
    /// from.
    /// </summary>
    public async Task<bool> SettlementDeleteClientAsync(string code)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/rozrachunki/klient/" + code + "/usun", new StringContent(string.Empty)).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
          string message = response.Content.ReadAsStringAsync().Result;
          LogDoPliku.WriteLine(message);
          EnovaLog.SaveToEnovaLog(message);
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
     
    }
    /// <summary>
    /// Sends the whole list of settlement objects in one request. Serialization runs before the
    /// pause, so a serialization error is thrown without waiting, and is logged and rethrown.
    /// </summary>
    public async Task<bool> DeleteSettlementsAsync(List<PriveTec.ZK.StronaInternetowa.Model.JSON.Settlement> settlements)
    {
      try
      {
        // Serialize the request content to JSON format
        string Json = JsonConvert.SerializeObject(settlements);
        Thread.Sleep(RequestDelay);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/rozrachunki/uuid/usun", new StringContent(Json)).ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
          string message = response.Content.ReadAsStringAsync().Result;
          LogDoPliku.WriteLine(message);
          EnovaLog.SaveToEnovaLog(message);
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
     
    }
    /// <summary>
    /// Converts each settlement index into a JSON Settlement, keeping the input order, and posts
    /// them all in one request; an empty input list posts "[]".
    /// </summary>
    public async Task<bool> SettlementPostAsync(List<RozrachunekIdx> settlements, string code)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        List<PriveTec.ZK.StronaInternetowa.Model.JSON.Settlement> settlementList = new List<PriveTec.ZK.StronaInternetowa.Model.JSON.Settlement>();
        foreach (RozrachunekIdx rozrachunek in settlements)
        {
          settlementList.Add(new PriveTec.ZK.StronaInternetowa.Model.JSON.Settlement(rozrachunek));
        }

        // Lists are serialized with JsonConvert.SerializeObject here, while single objects
        // elsewhere go through JsonConverter.ToJson.
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/rozrachunki/"+code, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(settlementList))).ConfigureAwait(false);
       
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          // Only the status is logged on failure here; the response body is not read and the file
          // log is not written.
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }
    /// <summary>
    /// The caller supplies a ready Client model. On failure only the status reaches EnovaLog, as in
    /// SettlementPostAsync.
    /// </summary>
    public async Task<bool> UpdateClientIDAsync(PriveTec.ZK.StronaInternetowa.Model.JSON.Client client)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/zmiana/id", new StringContent(Model.JSON.JsonConverter.ToJson(client))).ConfigureAwait(false);
        

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }

    /// <summary>
    /// Wraps the meter list in a Client model together with the client code and posts it in one
    /// request. There is no try/catch, so exceptions reach the caller unlogged.
    /// </summary>
    public async Task<bool> PostLicznikiAsync(List<PriveTec.ZK.StronaInternetowa.Model.JSON.Licznik> liczniki, string code)
    {
      Thread.Sleep(RequestDelay);  
      PriveTec.ZK.StronaInternetowa.Model.JSON.Client client = new PriveTec.ZK.StronaInternetowa.Model.JSON.Client(code, liczniki);

      string json = Newtonsoft.Json.JsonConvert.SerializeObject(client);
      var stringContent = new StringContent(json);

      HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/liczniki-wodomierze", stringContent).ConfigureAwait(false);
      response.EnsureSuccessStatusCode();
      // EnsureSuccessStatusCode has already thrown for any non-2xx status, so this line always
      // returns true when reached.
      return response.IsSuccessStatusCode;
    }
    /// <summary>
    /// Posts all documents for one client in a single request, with the client id in the path. If
    /// converting any document to Invoice throws, nothing is sent and the exception is logged and
    /// rethrown.
    /// </summary>
    public async Task<bool> InvoicesPostAsync(List<DokumentHandlowy> documents, string klient_id)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        List<PriveTec.ZK.StronaInternetowa.Model.JSON.Invoice> InvoiceList = new List<PriveTec.ZK.StronaInternetowa.Model.JSON.Invoice>();

        foreach (DokumentHandlowy document in documents)
        {
          InvoiceList.Add(new PriveTec.ZK.StronaInternetowa.Model.JSON.Invoice(document));

        }
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(InvoiceList);
        var stringContent = new StringContent(json);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/faktury2/" + klient_id, stringContent).ConfigureAwait(false);
        
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
          string message = response.Content.ReadAsStringAsync().Result;
          LogDoPliku.WriteLine(message);
          EnovaLog.SaveToEnovaLog(message);
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
    }
    
    /// <summary>
    /// Posts a list of readings. A non-2xx status throws, and the catch rethrows without logging,
    /// so logging is left to the caller.
    /// </summary>
    public async Task<bool> UploadReadings(List<PriveTec.ZK.StronaInternetowa.Model.JSON.Reading> Readings)
    {
      try
      {
        Thread.Sleep(RequestDelay);

        string json = Newtonsoft.Json.JsonConvert.SerializeObject(Readings);
        var stringContent = new StringContent(json);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/odczyty/dodaj", stringContent).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return response.IsSuccessStatusCode;
      }
      catch (Exception)
      {

        // Rethrows without writing to EnovaLog, unlike most methods in this class.
        throw;
      }
    }
    /// <summary>
    /// Reads readings from the site; a failing status or a bad body is logged and rethrown.
    /// </summary>
    public async Task<List<PriveTec.ZK.StronaInternetowa.Model.JSON.Reading>> GetReadingsAsync()
    {
      try
      {
        Thread.Sleep(RequestDelay);
        HttpResponseMessage response = await httpClient.GetAsync(AdresStrony + "/api/odczyty").ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonConvert.DeserializeObject<List<PriveTec.ZK.StronaInternetowa.Model.JSON.Reading>>(responseBody);
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
    }
    /// <summary>
    /// Sends the same Reading model to the "/status" path under readings. As in UploadReadings,
    /// failures throw and are rethrown without logging.
    /// </summary>
    public async Task<bool> PostImportedReadingsAsync(List<PriveTec.ZK.StronaInternetowa.Model.JSON.Reading> readings)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(readings);
        var stringContent = new StringContent(json);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/odczyty/status", stringContent).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return response.IsSuccessStatusCode;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Reads the users to deactivate with GET on the same path that DeactivateUser posts to. Errors
    /// are rethrown without logging.
    /// </summary>
    public async Task<List<DeactivatedUser>> GetUsersToDeactivate()
    {
      try
      {
        Thread.Sleep(RequestDelay);
        HttpResponseMessage response = await httpClient.GetAsync(AdresStrony + "/api/deaktywacja/user").ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonConvert.DeserializeObject<List<DeactivatedUser>>(responseBody);
      }
      catch (Exception)
      {

        throw;
      }
    }
    /// <summary>
    /// Posts the list of users to deactivate. A non-2xx status throws, so a returned value is
    /// always true.
    /// </summary>
    public async Task<bool> DeactivateUser(List<DeactivatedUser> users)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(users);
        var stringContent = new StringContent(json);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/deaktywacja/user", stringContent).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return response.IsSuccessStatusCode;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Posts a list of Client models in one request; on failure the status and body are written to
    /// both logs and false is returned.
    /// </summary>
    public async Task<bool> VirtualAccountsPostAsync(List<PriveTec.ZK.StronaInternetowa.Model.JSON.Client> Clients)
    {
      try
      {
        Thread.Sleep(RequestDelay);
        string JSONcontent = Newtonsoft.Json.JsonConvert.SerializeObject(Clients);
        HttpResponseMessage response = await httpClient.PostAsync(AdresStrony + "/api/klienci-rachunek", new StringContent(JSONcontent)).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          EnovaLog.SaveToEnovaLog("Status: " + response.StatusCode.ToString());
          LogDoPliku.WriteLine("Status: " + response.StatusCode.ToString());
          string message = response.Content.ReadAsStringAsync().Result;
          LogDoPliku.WriteLine(message);
          EnovaLog.SaveToEnovaLog(message);
          return false;
        }
      }
      catch (Exception ex)
      {
        EnovaLog.SaveToEnovaLog(ex);
        throw;
      }
      
    }
  }
}
