/*
 * Queries WMI for all Windows Plug and Play devices and gathers those whose caption contains the
 * lowercase text "cam" into a local list.
 */
using System;
using System.Collections.Generic;
using System.Management;


namespace Connection
{
    public class WebcamDiscovery
    {
        public void DetectWebcam()
        {
            var devices = new List<ManagementBaseObject>();

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * From Win32_PnPEntity");
            using ManagementObjectCollection found = searcher.Get();
            foreach (ManagementObject device in found)
            {
                         // The match is case-sensitive: "Webcam" matches but "Camera" doesn't. A
                         // missing caption becomes an empty string and is skipped.
                         if (Convert.ToString(device["Caption"]).Contains("cam"))
                        {
                            devices.Add(device);
                    }
            }
        }
    }
}
