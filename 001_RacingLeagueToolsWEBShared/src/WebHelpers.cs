/*
 * Static helpers for email checks, random identifiers, machine-id matching and password hashing.
 * The members share no state except one Random instance, which only the cloud id generator uses.
 */
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace RacingLeagueTools.WEB.Shared
{
    public static class WebHelpers
    {
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }

            var trimmedEmail = email.Trim();

            // A trailing dot is rejected before parsing.
            if (trimmedEmail.EndsWith("."))
            {
                return false;
            }
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == trimmedEmail;
            }
            catch
            {
                return false;
            }
        }

        #region Unique IDs
        private static readonly Random Random = new Random();

        public static string GenerateUniqueString()
        {
            // A 16-byte GUID gives 24 Base64 characters ending in "=="; removing '+', '/' and
            // padding leaves at most 22 characters, and fewer when '+' or '/' appear.
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("+", "").Replace("/", "").TrimEnd('=');
        }
        public static string GenerateUniqueString(int length)
        {
            var uniqueId = GenerateUniqueString();

            if (uniqueId.Length > length)
            {
                return uniqueId.Substring(0, length);
            }
            else if (uniqueId.Length < length)
            {
                // Appends new strings until the length is reached, so a length of 30 gives 22 + 22
                // = 44 characters, then cut to 30.
                while (uniqueId.Length < length)
                {
                    uniqueId += GenerateUniqueString();
                }

                // - Cut the string to the desired value
                return uniqueId.Substring(0, length);
            }
            return uniqueId;
        }

        public static string GenerateUniqueNumber(int length)
        {
            const string chars = "0123456789";
            // Each digit comes from RandomNumberGenerator, and leading zeros are kept.
            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
        }

        public static string GenerateRandomCloudId()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Four characters from 36 give 1,679,616 combinations, and nothing here checks for
            // duplicates.
            return new string(Enumerable.Repeat(chars, 4)
                .Select(s => s[Random.Next(s.Length)]).ToArray());
        }

        public static bool CompareMachineUniqueId(string initMachineId, string targetMachineId, bool isStrict = true)
        {
            // A missing id on either side counts as a match.
            if (initMachineId == null || targetMachineId == null)
            {
                return true;
            }

            // Ids are read as three 6-character segments, and ids of any other length never match.
            if (initMachineId.Length != 18
                || targetMachineId.Length != 18)
            {
                return false;
            }

            // - Compare the processor first part
            var countEquals = 0;
            if (initMachineId.Substring(0, 6).Equals(targetMachineId.Substring(0, 6)))
            {
                countEquals++;
            }

            // - Compare the motherboard serial number
            if (initMachineId.Substring(6, 6).Equals(targetMachineId.Substring(6, 6)))
            {
                countEquals++;
            }
            //- Advanced check compare the wmi serial number,
            if (initMachineId.Substring(12, 6).Equals(targetMachineId.Substring(12, 6)))
            {
                countEquals++;
            }

            // Two of the three segments are enough. For example, a match on the first and third
            // segments gives a count of 2 and returns true.
            return countEquals >= 2;
        }
        #endregion

        #region Security Helpers
        public static string HashPassword(string password)
        {
            using (var sha256 = SHA256.Create())
            {
                var hashedBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
                // Returns 64 lowercase hex characters of the UTF-8 SHA-256. With no salt, the same
                // password always gives the same string.
                return BitConverter.ToString(hashedBytes).Replace("-", "").ToLower();
            }
        }
        #endregion
    }
}
