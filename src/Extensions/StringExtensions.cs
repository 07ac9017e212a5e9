using System.Linq;

namespace ZallaTix.Sdk.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Brings a phone as typed at the till ("8 (916) 123-45-67", "+7 916 123 45 67") to the one form
    /// +7XXXXXXXXXX. A phone of another shape is returned as it is.
    /// </summary>
    public static string NormalizePhone(this string phone)
    {
        var digits = new string(phone.Where(char.IsDigit).ToArray());
        if (digits.Length == 11 && (digits[0] == '7' || digits[0] == '8'))
        {
            return "+7" + digits.Substring(1);
        }

        return phone;
    }
}
