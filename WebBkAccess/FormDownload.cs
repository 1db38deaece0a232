/*
 * Plain data holders for the program's records: BukkenInfo objects each carry a list of PlanInfo
 * entries, alongside login credentials, plan and file metadata, and storage usage figures. None of
 * these types calls another beyond BukkenInfo creating its list and PlanInfo resetting itself.
 * Usagedata holds the only logic: its used_size reports either a stored total or the sum of four
 * parts, depending on a flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization.Json;
using System.Numerics;
using System.Security.Cryptography;
using System.Resources;
using System.IO.Compression;

namespace WebBkAccess
{
    internal class BukkenInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public DateTime update_at { get; set; }
        public string eigyoStaffCode { get; set; }
        public string sekkeiStaffCode { get; set; }
        public string sekisanStaffCode { get; set; }
        public string koujiStaffCode { get; set; }

        // particularNode
        public string particularNode { get; set; }
          
        public List<PlanInfo> infos { get; set; }

        /// <summary>
        /// The list is created here, so callers can add plans straight away without a null check.
        /// </summary>
        public BukkenInfo()
        {
            infos = new List<PlanInfo>();
        }
    }

    internal class PlanInfo
    {
        /// <summary>
        /// Puts all thirteen properties back to empty strings, false, zero or default DateTime, so
        /// a reused instance holds nothing from its previous contents.
        /// </summary>
        public void Clear()
        {
            bukken_id = id = name = "";
            update_at = default(DateTime);
            is_upload = false;
            file_size = 0;
            memo01 = memo02 = "";
            ground_floor = basement_floor = "";
            zip_path = "";
            is_compress = false;
            is_export = false;
        }
        /// <summary>
        /// Calling Clear means a new instance never starts with null strings.
        /// </summary>
        public PlanInfo()
        {
            Clear();
        }
        public string bukken_id { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public DateTime update_at { get; set; }
        public bool is_upload { get; set; }
        public long file_size { get; set; }
        public string memo01 { get; set; }
        public string memo02 { get; set; }
        public string ground_floor { get; set; }
        public string basement_floor { get; set; }
        public string zip_path { get; set; }
        public bool is_compress { get; set; }
        public bool is_export { get; set; }
    }

    /// <summary>
    /// Being a struct, it is copied on assignment, and a default instance has null id and password.
    /// </summary>
    public struct AuthInfo
    {
        public string id { get; set; }
        public string password { get; set; }
    }

    internal class DmPlanInfo
    {
        public string plan_id { get; set; }
        public string plan_name { get; set; }
        public string article_id { get; set; }
        public string article_name { get; set; }
    }

    internal class DmFileInfo
    {
        public string file_id { get; set; }
        public string article_id { get; set; }
        public string plan_id { get; set; }
        public string file_name { get; set; }
        public int file_size { get; set; }
        public string created_at { get; set; }
        public string updated_at { get; set; }
        public string created_employee { get; set; }
        public string created_employee_id { get; set; }
        public string updated_employee { get; set; }
        public string updated_employee_id { get; set; }
    }
	
	internal class Usagedata
	{
		/// <summary>
		/// With the flag false, used_size returns the stored 0.0 until something sets it.
		/// </summary>
		public Usagedata()
		{
			used_size = 0.0;
			grade_limit = 3.0;
			used_size_enabled = false;
            used_plan_size = used_deliver_size = used_customer_size = used_masters_size = 0;
		}
		
		private double _used_size;
		/// <summary>
		/// When used_size_enabled is true, the stored value is ignored and the four parts are
		/// summed, e.g. 1.0 + 0.5 + 0.25 + 0.25 gives 2.0.
		/// </summary>
		public double used_size {
            get {
                if(!used_size_enabled) {
                    return _used_size;
                }
                else {
                    return used_plan_size + used_deliver_size + used_customer_size + used_masters_size;
                }
            }
            set {
                // The value is stored even while the flag is on, and it is reported again once the
                // flag is turned off.
                _used_size = value;
            }
        }
		public double grade_limit { get; set; }
		public bool used_size_enabled { get; set; }
        public double used_plan_size { get; set; }
        public double used_deliver_size { get; set; }
        public double used_customer_size { get; set; }
        public double used_masters_size { get; set; }
	}
}
