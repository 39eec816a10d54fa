/*
 * Static checks for form input: an email pattern, non-empty tests for plain values and passwords,
 * and rules for folder names.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace WorldBuilder.Misc
{
    public static class Validator
    {
        public static bool IsValidEmail(string email)
        {
            // The local part allows letters, digits, underscores, dots and hyphens. The domain is
            // one label that may contain hyphens, followed by one or more dot-labels of two or
            // more word characters each. A final label of a single character therefore fails.
            Regex rx = new Regex(
            @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$",
            RegexOptions.IgnoreCase);
            return !string.IsNullOrEmpty(email) && rx.IsMatch(email);
        }

        public static bool IsNotNullAndEmpty(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool IsPassword(string password)
        {
            return !string.IsNullOrEmpty(password);
        }

        public static bool IsValidFolderName(string folderName)
        {
            //check for invalid characters
            foreach (var c in folderName)
            {
                // The set of invalid characters depends on the operating system running the code.
                var invalidCharacters = Path.GetInvalidFileNameChars();
                if (Array.IndexOf(invalidCharacters, c) >= 0)
                    return false;
            }

            //check for length
            var maxLength = 255;
            if (folderName.Length > maxLength)
                return false;

            //check for invalid start and end character
            if (folderName.StartsWith(" ") || folderName.EndsWith(" "))
                return false;

            //check for any restricted or unsupported values
            string pattern = @"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$";
            // The pattern is anchored, so only an exact reserved name matches, in any case: "com3"
            // fails while "con1" passes.
            if (Regex.IsMatch(folderName, pattern, RegexOptions.IgnoreCase))
                return false;

            return true;
        }
    }
}
