// Stand-in for the outside licensing library, which can't be had here. It always refuses:
// both checks answer with an empty string, never the protection key.
namespace FENROTOR_World
{
    public class LicenseOptions
    {
        public string iCode;
        public string ProductName;
        public System.Version ProductVersion;
        public object AcadAppCOM;
        public string SpecialKey;
        public int TrialLimit;
        public License.TrialMode TrialMode;
        public string AppPath;
    }

    public class License
    {
        public enum TrialMode
        {
            TrialTimer
        }

        public static License NewLicense(LicenseOptions options, string key)
        {
            return new License();
        }

        public string CheckLicenseOrTrial(bool showDialog, ref int days, bool silent)
        {
            return string.Empty;
        }

        public string Licensed(bool showDialog, bool silent, bool check)
        {
            return string.Empty;
        }
    }
}
