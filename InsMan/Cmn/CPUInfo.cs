/*
 * Keeps the verified company account in one HKLM subkey. Save writes it after a license check, and
 * Load reads it back for logging and for WebLi, returning empty values when the key is absent.
 */
using Microsoft.Win32;

namespace InsMan.Cmn
{
    /// <summary>
    /// ライセンスを確認した会社(CPU)の情報とそのアカウント。製品 CpuInfo のキーに置くので、その製品の登録解除で消える
    /// </summary>
    public static class CPUInfo
    {
        private const string KeyName = Config.RegRoot + @"\CpuInfo";

        public static bool Load(out EnterpriseShape enterprise, out string licenseId, out string mail, out string companyName, out string password)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(KeyName))
            {
                // A missing key or value gives 0 and empty strings. The result reports whether the
                // key exists at all, not whether each value is set.
                enterprise = (EnterpriseShape)(int)(key?.GetValue("Enterprise") ?? 0);
                licenseId = (string)key?.GetValue("LicenseId") ?? string.Empty;
                mail = (string)key?.GetValue("Mail") ?? string.Empty;
                companyName = (string)key?.GetValue("CompanyName") ?? string.Empty;
                password = (string)key?.GetValue("Password") ?? string.Empty;
                return key != null;
            }
        }

        public static void Save(string mail, string password, LiInfo license)
        {
            // CreateSubKey opens an existing key or creates it, so each Save overwrites all five
            // values. Writing under LocalMachine needs administrator rights.
            using (var key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                key.SetValue("Enterprise", (int)license.Enterprise);
                key.SetValue("LicenseId", license.LicenseId);
                key.SetValue("Mail", mail);
                key.SetValue("Password", password);
                key.SetValue("CompanyName", license.CompanyName);
            }
        }
    }
}
