/*
 * Stand-in for the Vimeo service, which can't be had here: in process, shared by all agents and
 * locked on Videos. Any password signs a user in. VIMEO_SERVICE_ADDRESS names its address.
 */
using System;
using System.Collections.Generic;

namespace VimeoWrapper
{
    internal class VimeoVideo
    {
        public string Owner, Title, Caption, Tags;
        public enumPrivacySettings Privacy;
        public ulong Size;
    }

    internal static class VimeoService
    {
        internal const ulong Quota = 1UL << 30;
        internal static readonly HashSet<string> Frobs = new HashSet<string>();
        internal static readonly Dictionary<string, int> UserIds = new Dictionary<string, int>();
        internal static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        internal static readonly Dictionary<string, VimeoVideo> Videos = new Dictionary<string, VimeoVideo>();
        internal static int LastVideoId = 100000;

        internal static string Url
        {
            get { return "http://" + (Environment.GetEnvironmentVariable("VIMEO_SERVICE_ADDRESS") ?? "localhost"); }
        }

        internal static string UserOf(string strToken)
        {
            lock (Videos) return Tokens.GetValueOrDefault(strToken ?? "");
        }

        internal static ulong RemainingSpace(string strUser)
        {
            ulong ullRemaining = Quota;
            lock (Videos) foreach (VimeoVideo v in Videos.Values) if (v.Owner == strUser) ullRemaining -= v.Size;
            return ullRemaining;
        }
    }
}
