/*
 * Holds one driver's contact and account details plus the manifests assigned to that driver. The
 * constructor starts Manifests as an empty list so items can be added straight away.
 */
using System;
using System.Collections.Generic;

namespace PelnoVo.Classes
{
    public class Driver
    {
        public Driver()
        {
            Manifests = new List<Manifest>();
        }

        public int DriverID { get; set; }
        public string DriverName { get; set; }
        public string DriverAddress { get; set; }
        public string DriverCity { get; set; }
        public string DriverState { get; set; }
        public string DriverZip { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
        public string DriverEmail { get; set; }
        public string UserName { get; set; }
        public Guid DrvrGUID { get; set; }
        public bool Active { get; set; }
        public int MobileControlNo { get; set; }

        /// <summary>
        /// Virtual and publicly settable, so a caller may replace the list, even with null, after
        /// construction.
        /// </summary>
        public virtual IList<Manifest> Manifests { get; set; }
    }
}
