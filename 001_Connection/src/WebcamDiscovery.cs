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

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * From Win32_PnPEntity");
            foreach (ManagementObject device in searcher.Get())
            {
                         if (Convert.ToString(device["Caption"]).Contains("cam"))
                        {
                            devices.Add(device);
                    }
            }
        }
    }
}
