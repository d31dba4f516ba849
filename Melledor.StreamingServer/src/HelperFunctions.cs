using Melledor.Common;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer
{
    using System;
    using System.Net;
    using System.Collections.Generic;
    using Melledor.StreamingServer.Properties;
    using System.Net.Sockets;

    public class HelperFunctions
    {
        static internal string GeneratePlayerURLLink(Comms_TriggeredEventVB20MsgV1 trigger, string streamName)
        {
            string urlLink = "vmsp://";

            urlLink += Program.LocalSettings.ExternalHostName;
            string port = "";
            // Any PlayerConnections value not listed here leaves the port out, so the link becomes
            // host/stream.
            switch (Settings.Default.PlayerConnections)
            {
                case SocketType.Standard:
                    port = ":" + Settings.Default.PlayerPort.ToString();
                    break;
                case SocketType.SSL:
                    port = ":" + Settings.Default.PlayerSecurePort.ToString();
                    break;
                case SocketType.Both:
                    port = ":" + Settings.Default.PlayerPort.ToString() + ":" + Settings.Default.PlayerSecurePort.ToString();
                    break;
            }
            urlLink += port + "/";

            urlLink += streamName;  
            urlLink += "?Cam=" + trigger.SourceListing;
            // The time is formatted without a zone, so the link carries EventTime exactly as
            // stored.
            urlLink += "&Playtime=" + trigger.EventTime.ToString("yyyy-MM-ddTHH:mm:ss");

            string weblink = string.Format("<a href=\"{0}\">Launch Viewer</a>", urlLink);
            // The link is returned as an HTML fragment with two breaks in front of it, meant to be
            // appended to an HTML body.
            return "</br></br>" + weblink;
        }

        /// <summary>       
        /// Will test target string to check if anytext if contained in the filter
        /// </summary>      
        /// <param name="target"></param> target source where checks are made 
        /// <param name="inputFilter"></param> filter (search text) string is comma separated 
        /// <returns>True is found otherwise filter</returns>
        public static bool IsMatchingFilter(string target, string inputFilter)
        {
            // A null, empty, or separator-only filter matches everything. A null target with a
            // non-empty filter throws here.
            if (inputFilter == null)
                return true;

            if (inputFilter.Length == 0)
                return true;

            if (inputFilter.Length > 0 && target.Length == 0)
                return false; // has a filter but the target is nothing

            List<string> fliterArray = new List<string>();
            foreach (string x in inputFilter.Split(','))
            {
                if (x.Length > 0)
                {
                    fliterArray.Add(x); // array list with inputfilter split by ',', Strings only
                }
            }

            if (fliterArray.Count == 0)
                return true; // filter holds only separators

            List<int> filterIntArray = new List<int>();
            foreach (string x in fliterArray)
            {
                int foundint = 0;
                if (int.TryParse(x, out foundint))
                {
                    filterIntArray.Add(foundint); // should go here if the whole array is numaric
                }
            }

            // Numeric matching is used only when every filter term parses as an int, for example
            // "3,12". Then "1" does not match a target of "12", but "12" does. Target terms that
            // are not numbers are skipped.
            if (filterIntArray.Count == fliterArray.Count)
            {
                // tests all Number Array Only
                List<int> targetIntArray = new List<int>();
                foreach (string x in target.Split(','))
                {
                    if (x.Length > 0)
                    {
                        int foundint = 0;
                        if (int.TryParse(x, out foundint))
                        {
                            targetIntArray.Add(foundint); // array from target split by ','.
                        }
                    }
                }


                // search for any match from the filter in the target array.

                foreach (int i in filterIntArray)
                {
                    if (targetIntArray.Contains(i))
                    {
                        // match found
                        return true;
                    }
                }

            }
            else
            {  // test as given incase there is mixed strings and numbers.
                // If any term is not numeric, every term becomes a case-insensitive substring
                // test, so "1" matches "cam12". Spaces around terms are kept, so they take part in
                // the match.
                foreach (string x in fliterArray)
                {
                    if (target.ToLower().Contains(x.ToLower()))
                    {
                        // match found
                        return true;
                    }
                }
            }

            return false;
        }

        public static string IPAddressToIP4(IPAddress ipaddress)
        {
            if (ipaddress == null)
            {
                return "";
            }
            if (ipaddress.IsIPv4MappedToIPv6)
            {
                return ipaddress.MapToIPv4().ToString();
            }
            return ipaddress.ToString();
        }


    }

    
}
