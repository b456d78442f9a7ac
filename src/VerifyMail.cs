/*
 * Checks whether a string looks like an e-mail address. The part after the first @ is converted to
 * its ASCII form with IdnMapping, then the whole string is matched against a case-insensitive
 * pattern.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

public class VerifyMail {

    private static bool invalid = true;

    public static bool IsValidEmail(string strIn)
    {
        // The static flag carries a conversion failure out of the regex callback, which can only
        // return a string, so it is reset at the start of every call.
        invalid = false;
        if (String.IsNullOrEmpty(strIn))
            return false;

        // Use IdnMapping class to convert Unicode domain names.
        strIn = Regex.Replace(strIn, @"(@)(.+)$", DomainMapper, RegexOptions.None);

        // A domain that cannot be converted fails here. The pattern then accepts a quoted or
        // dot-separated local part ending in a letter or digit, and a domain that is either a
        // bracketed IPv4 literal or dotted labels ending in a 2 to 24 character top level.
        if (invalid)
            return false;

        // Return true if strIn is in valid e-mail format.
        return Regex.IsMatch(strIn,
               @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
               @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
               RegexOptions.IgnoreCase);
    }

    private static string DomainMapper(Match match)
    {
        IdnMapping idn = new IdnMapping();

        // Group 2 is everything after the first @, because .+ runs to the end of the string.
        string domainName = match.Groups[2].Value;
        try
        {
            domainName = idn.GetAscii(domainName);
        }
        catch (ArgumentException)
        {
            invalid = true;
        }
        return match.Groups[1].Value + domainName;
    }
}
