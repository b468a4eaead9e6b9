/*
 * Describes a hosted session, covering its region, ID, game version, host, world and scenario
 * names and an optional password hash. It converts that description to and from a single
 * '|'-separated string. The host builds one from the game state, and a reader gets one back
 * through TryUnpackFromString, which returns null for any string that does not parse. Password
 * checks hash the candidate together with the host and world names and compare the result with the
 * stored hash, so the token holds no plain password.
 */
using System;
using System.Text;
using UdpKit;
using UnityEngine;
using System.Security.Cryptography;

namespace ylands.mp
{
    public class SessionDescriptorToken
    {
        public string Region;
        public string SessionId;
        public GameVersion Version;
        public string HostUsername;
        public string YlandName;
        public string ScenarioName;
        public bool LocalizeScenarioName;
        public string PasswordHashInBase64;

        public SessionDescriptorToken(GameState state, string region, string sessionId)
        {
            SessionId = sessionId;
            Version = GameVersion.Current;
            HostUsername = Credentials.UserName;
            YlandName = state.Settings.mName;
            ScenarioName = state.Scenario.Name;
            LocalizeScenarioName = state.Scenario.Builtin;
            PasswordHashInBase64 = string.Empty;
            // Without a password the hash stays empty, which IsPasswordProtected reads as an open
            // session.
            if (!string.IsNullOrEmpty(state.Settings.mMpPassword))
            {
                // The names are escaped before hashing so that the hash matches one recomputed
                // from unpacked fields. Those fields are already free of separators, so escaping
                // them again changes nothing.
                PasswordHashInBase64 = ComputeHashBase64(state.Settings.mMpPassword, Escape(HostUsername), Escape(YlandName));
            }
            Region = region;
        }

        private SessionDescriptorToken()
        {
        }

        public bool IsPasswordProtected { get { return !string.IsNullOrEmpty(PasswordHashInBase64); } }

        public bool IsPassword(string password)
        {
            return PasswordHashInBase64 == ComputeHashBase64(password, Escape(HostUsername), Escape(YlandName));
        }

        /// <summary>
        /// Produces eight fields joined by '|', for example eu|abc|1.2.300.main|host|island|scen|0|
        /// for a session with no password, where the last field is empty. Region and SessionId are
        /// appended unescaped, so they must not contain '|'.
        /// </summary>
        public string PackToString()
        {
            var sb = new StringBuilder();
            sb.Append(Region);
            sb.Append(kSeparator);
            sb.Append(SessionId);
            sb.Append(kSeparator);
            sb.AppendFormat("{0}.{1}.{2}.{3}", Version.Major, Version.Minor, Version.SvnRevision, Version.Branch);
            sb.Append(kSeparator);
            sb.Append(Escape(HostUsername));
            sb.Append(kSeparator);
            sb.Append(Escape(YlandName));
            sb.Append(kSeparator);
            sb.Append(Escape(ScenarioName));
            sb.Append(kSeparator);
            sb.Append(LocalizeScenarioName ? 1 : 0);
            sb.Append(kSeparator);
            sb.Append(PasswordHashInBase64);
            return sb.ToString();
        }


        /// <summary>
        /// Every field must be present, even an empty hash, because Split keeps empty entries; any
        /// other field count returns null.
        /// </summary>
        public static SessionDescriptorToken TryUnpackFromString(string packedDescriptor)
        {
            var elements = packedDescriptor.Split(kDescriptorElementSeparator, StringSplitOptions.None);
            if (elements.Length != kNumDescriptorElements) return null;
            var index = 0;
            var res = new SessionDescriptorToken();
            res.Region = elements[index++];
            res.SessionId = elements[index++];

            // The version needs exactly four dot-separated parts. Empty parts are dropped, so a
            // branch that is empty or contains a dot changes the count and unpacking returns null.
            var versionElems = elements[index++].Split(kVersionElementSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (versionElems.Length != 4) return null;
            if (!int.TryParse(versionElems[0], out res.Version.Major)) return null;
            if (!int.TryParse(versionElems[1], out res.Version.Minor)) return null;
            if (!int.TryParse(versionElems[2], out res.Version.SvnRevision)) return null;
            res.Version.Branch = versionElems[3];

            res.HostUsername = elements[index++];
            res.YlandName = elements[index++];
            res.ScenarioName = elements[index++];
            // Only "1" and "0" are accepted for the localize flag; anything else returns null.
            if (elements[index] == "1")
            {
                res.LocalizeScenarioName = true;
            }
            else
            {
                if (elements[index] != "0") return null;
                res.LocalizeScenarioName = false;
            }
            ++index;
            res.PasswordHashInBase64 = elements[index++];

            return res;
        }

        /// <summary>
        /// Removes every '|' so that a value cannot add fields to the packed string.
        /// </summary>
        private string Escape(string value)
        {
            return value.Replace(kSeparator, string.Empty);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the password, joined with the host name, map name and a fixed
        /// prefix and suffix, then Base64-encodes the digest.
        /// </summary>
        public static string ComputeHashBase64(string password, string hostUserName, string mapName)
        {
            string saltedPass = _saltPrefix + password + hostUserName + mapName + _saltSuffix;
            var hashBytes = _hasher.ComputeHash(Encoding.UTF8.GetBytes(saltedPass));
            return Convert.ToBase64String(hashBytes);
        }

        private const int kNumDescriptorElements = 8;
        private static readonly string[] kDescriptorElementSeparator = new string[] { kSeparator };
        private const string kSeparator = "|";
        private static readonly char[] kVersionElementSeparator = new char[] { '.' };
        private static HashAlgorithm _hasher = new SHA1CryptoServiceProvider();
        private const string _saltPrefix = "^&*d";
        private const string _saltSuffix = "?!a0";
    }
}
