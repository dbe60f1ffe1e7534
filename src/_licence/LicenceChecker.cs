using System;
using Soneta.Business;

namespace PriveTec.ZK.StronaInternetowa._licence
{
    /// <summary>
    /// The add-on's licence check: asks the ERP whether this add-on is licensed for the database.
    /// </summary>
    public static class LicenceChecker
    {
        public const string Product = "PriveTec.ZK.StronaInternetowa";

        public static void Check(Context cx)
        {
            if (!cx.Session.Login.Database.IsLicensed(Product))
                throw new Exception("Brak licencji na dodatek Strona Internetowa (ZK). Skontaktuj się z dostawcą dodatku.");
        }
    }
}
