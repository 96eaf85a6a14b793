/*
 * Two plain data holders for network connection settings. Profile is filled all at once through
 * its constructor, which stores each argument as given, while VeederSite starts with empty strings
 * and is set field by field.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;

namespace IxnoVikCaltavikSoftware
{
    public class Profile
    {
        public string Name;
        public string LaptopIP;
        public string Mask;
        public string Gateway;
        public string TargetIP;
        public string Url;
        public string Notes;
        public Profile(string name, string laptop, string mask, string gateway, string target, string url, string notes)
        { Name=name; LaptopIP=laptop; Mask=mask; Gateway=gateway; TargetIP=target; Url=url; Notes=notes; }
    }

    public class VeederSite
    {
        public string SiteName = "";
        public string StoreNumber = "";
        public string Address = "";
        public string DeviceIP = "";
        /// <summary>
        /// Defaults to a 24-bit subnet mask. Every other field starts empty rather than null.
        /// </summary>
        public string Mask = "255.255.255.0";
        public string LaptopIP = "";
        public string Mac = "";
        public string Url = "";
        public string Notes = "";
    }
}
