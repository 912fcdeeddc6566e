using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Connection.Extensions
{
    public class Extractors
    {

        /// <summary>
        /// Extract ip address from onvif capabilities url
        /// </summary>
        /// <param name="onvifAddress"></param>
        /// <returns></returns>
        public static string GetIpAddress(string onvifAddress)
        {
            var regex = new Regex(@"\b(?:[0-9]{1,3}\.){3}[0-9]{1,3}\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            return regex.Match(onvifAddress).Value;
        }

        /// <summary>
        /// Extract onvif port from onvif url
        /// </summary>
        /// <param name="onvifAddress"></param>
        /// <returns></returns>
        public static string GetOnvifPort(string onvifAddress)
        {


            string lResult = null;

            // Define regular expression:
            const string pattern = ":(?<port>[0-9]+)";

            // Create the Regex object with default options:
            Regex regex = new Regex(pattern,
                RegexOptions.None,
                TimeSpan.FromMilliseconds(150));

            // Perform the Match operation:
            Match result = regex.Match(onvifAddress);

            // Did it succeed?
            if (result.Success)
            {
                lResult = result.Result("${port}");

                lResult = lResult.Replace(":", "");

            }



            return lResult;
        }

        /// <summary>
        /// Get camera mac address from arp ip table
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public static string GetMacAddress(string ipAddress)
        {
            string lResult = string.Empty;

            IPAddress lParsedAddress;
            // An empty or unparsable address, such as GetIpAddress finding nothing, returns the
            // not-found text without running arp.
            if (!IPAddress.TryParse(ipAddress, out lParsedAddress))
            {
                return "not mac found";
            }

            using var p = new System.Diagnostics.Process()
            {
                StartInfo = { FileName = "arp", Arguments = "-a " + lParsedAddress.ToString(), UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true }
            };
            p.Start();
            // All output is read before WaitForExit so a full output pipe cannot block the child
            // process.
            string[] outputParts = p.StandardOutput.ReadToEnd().Split('-');
            p.WaitForExit();

            // Assumes three hyphens come before a hyphen-separated MAC. Part 3 ends with the first
            // octet and part 8 starts with the last. Parts "…aa","bb","cc","dd","ee","ff dynamic"
            // give "AA:BB:CC:DD:EE:FF".
            if (outputParts.Length >= 9)
            {
                lResult = (outputParts[3].Substring(Math.Max(0, outputParts[3].Length - 2)) + ":" + outputParts[4] + ":" + outputParts[5] + ":" + outputParts[6] + ":" + outputParts[7] + ":" + outputParts[8].Substring(0, 2)).ToUpper();
            }
            else
            {
                lResult = "not mac found";
            }


            return lResult;
        }

        /// <summary>
        /// Get from url rstp port with parameters inside like: rtsp://10.0.0.42:554/onvif/profile1/media.smp
        /// </summary>
        /// <param name="rtsp"></param>
        /// <returns></returns>
        public static string PortWithParameters(string rtsp)
        {


            string lResult = null;

            // Define regular expression:
            const string pattern = ":(?<port>[0-9]+.+)";

            // Create the Regex object with default options:
            Regex regex = new Regex(pattern,
                RegexOptions.None,
                TimeSpan.FromMilliseconds(150));

            // Perform the Match operation:
            Match result = regex.Match(rtsp);

            // Did it succeed?
            if (result.Success)
            {
                // Everything after the first colon-plus-digit is kept. The Replace also strips
                // every later colon in that tail.
                lResult = result.Result("${port}");

                lResult = lResult.Replace(":", "");

            }



            return lResult;
        }

        /// <summary>
        /// Get string parameters from: 554/onvif/profile1/media.smp
        /// </summary>
        /// <param name="rtspWithParams"></param>
        /// <returns></returns>
        public static string GetParameters(string rtspWithParams)
        {
            string lResult = null;

            if(rtspWithParams.Contains('/'))
            {
                // Drops the text up to the first '/'. "554/onvif/profile1/media.smp" gives
                // "onvif/profile1/media.smp"; input without '/' gives null.
                lResult = rtspWithParams.Substring(rtspWithParams.IndexOf('/') + 1);
            }


            return lResult;
        }


        /// <summary>
        /// Add to existing parameters some other parameters
        /// </summary>
        /// <param name="rtspWithParams"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static string AddParamsToRTSP(string rtspWithParams, string parameters)
        {
            string lResult = null;

            if (rtspWithParams != null && rtspWithParams != string.Empty)
            {
                if (rtspWithParams.Contains('/'))
                {
                    // Keeps only the text before the first '/'. ("554/old/x", "a/b") gives
                    // "554/a/b"; null or empty input gives "/a/b".
                    lResult = rtspWithParams.Split('/').First() + "/" + parameters;
                }
                else
                {
                    lResult = rtspWithParams + "/" + parameters;

                }
            }
            else
            {
                lResult = "/" + parameters;
            }



            return lResult;
        }
    }
}
