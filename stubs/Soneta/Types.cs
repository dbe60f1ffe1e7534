// Plain stand-in for the ERP host: the value types of Soneta.Types (Date, Percent, Currency)
// and Soneta.Tools.CoreTools.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Soneta.Types
{
    /// <summary>A calendar date; written as yyyy-MM-dd.</summary>
    [JsonConverter(typeof(ValueJsonConverter))]
    public readonly struct Date : IComparable, IEquatable<Date>
    {
        private readonly DateTime value;
        public Date(DateTime dateTime) { value = dateTime.Date; }
        public static Date Today => new Date(DateTime.Today);
        public static readonly Date Empty = default;
        public static implicit operator DateTime(Date date) => date.value;

        /// <summary>Reads yyyy-MM-dd, else the current culture's date format.</summary>
        public static Date Parse(string text) =>
            new Date(DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d : DateTime.Parse(text, CultureInfo.CurrentCulture));

        public int CompareTo(object obj) => value.CompareTo(((Date)obj).value);
        public bool Equals(Date other) => value == other.value;
        public override bool Equals(object obj) => obj is Date d && Equals(d);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(Date a, Date b) => a.Equals(b);
        public static bool operator !=(Date a, Date b) => !a.Equals(b);
        public override string ToString() => value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>A percentage; Value is the fraction (0.05 for 5%).</summary>
    [JsonConverter(typeof(ValueJsonConverter))]
    public readonly struct Percent
    {
        public Percent(decimal value) { Value = value; }
        public decimal Value { get; }
        public static readonly Percent Zero = default;
        /// <summary>Reads "5%" or "5" as five percent.</summary>
        public static Percent Parse(string text) =>
            new Percent(decimal.Parse(text.Trim().TrimEnd('%'), CultureInfo.InvariantCulture) / 100m);
        public override string ToString() => (Value * 100m).ToString("0.##", CultureInfo.InvariantCulture) + "%";
    }

    /// <summary>An amount of money in the document's currency.</summary>
    [JsonConverter(typeof(ValueJsonConverter))]
    public readonly struct Currency
    {
        /// <summary>
        /// This stub holds only the amount and prints it with two decimals; the ERP's Currency also
        /// carries the currency symbol.
        /// </summary>
        public Currency(decimal value) { Value = value; }
        public decimal Value { get; }
        public static bool operator ==(Currency a, decimal b) => a.Value == b;
        public static bool operator !=(Currency a, decimal b) => a.Value != b;
        public override bool Equals(object obj) => obj is Currency c && c.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString("0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>Writes Date as text, Percent and Currency as numbers.</summary>
    public class ValueJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(Date) || objectType == typeof(Percent) || objectType == typeof(Currency);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is Date d) writer.WriteValue(d.ToString());
            else if (value is Percent p) writer.WriteValue(p.Value);
            else writer.WriteValue(((Currency)value).Value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType == typeof(Date)) return Date.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
            decimal number = Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
            return objectType == typeof(Percent) ? new Percent(number) : (object)new Currency(number);
        }
    }
}

namespace Soneta.Tools
{
    public static class CoreTools
    {
        public static void StreamCopy(Stream source, Stream destination) => source.CopyTo(destination);
    }
}
