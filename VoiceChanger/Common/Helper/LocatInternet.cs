/*
 * Finds the user's location from Windows settings by calling kernel32 functions through P/Invoke.
 * GetUserGeoID with the nation class returns the user's configured location id. Each Is...Area
 * method compares that id with fixed values. GetGeoFriendlyName turns an id into a display name in
 * the user's default locale.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace VoiceChanger.Common.Helper
{
    /// <summary>
    /// 表示用户所使用的内容位置
    /// </summary>
    public class LocatInternet
    {
        // Define the constants needed for geo info. 
        private const int GEOCLASS_NATION = 16;
        private const int GEO_NATION = 0x0001;
        private const int GEO_LATITUDE = 0x0002;
        private const int GEO_LONGITUDE = 0x0003;
        private const int GEO_ISO2 = 0x0004;
        private const int GEO_ISO3 = 0x0005;
        private const int GEO_RFC1766 = 0x0006;
        private const int GEO_LCID = 0x0007;
        private const int GEO_FRIENDLYNAME = 0x0008;
        private const int GEO_OFFICIALNAME = 0x0009;
        private const int GEO_TIMEZONES = 0x000A;
        private const int GEO_OFFICIALLANGUAGES = 0x000B;

        /// <summary>
        /// The StringBuilder parameter is marshaled as a buffer the native call fills.
        /// </summary>
        [DllImport("kernel32.dll")]
        static private extern int GetUserGeoID(int geoId);

        [DllImport("kernel32.dll")]
        static private extern int GetGeoInfo(int geoid, int GeoType, System.Text.StringBuilder lpGeoData, int cchData, int langid);

        [DllImport("kernel32.dll")]
        static private extern int GetUserDefaultLCID();

        /// <summary>
        /// Gets the geo friendly name from the windows API.
        /// </summary>
        /// <param name="geoId">The geo id we're after.</param>
        /// <returns></returns>
        public static string GetGeoFriendlyName(int geoId)
        {
            int sysLocal = GetUserDefaultLCID();
            StringBuilder buffer = new StringBuilder(50);
            // The call's return value is not checked, and cchData caps the name at 50 characters;
            // if nothing is written, an empty string is returned.
            GetGeoInfo(geoId, GEO_FRIENDLYNAME, buffer, buffer.Capacity, sysLocal);
            return buffer.ToString();
        }


        /// <summary>
        ///  是否处于国外
        /// </summary>
        /// <returns></returns>
        public static bool IsInternationalArea()
        {
            // The id comes from the user's Windows region setting, not the network, so changing
            // that setting changes the result.
            int geoId = LocatInternet.GetUserGeoID(LocatInternet.GEOCLASS_NATION);

            // Only id 45 gives false; every other id, including the value returned when no
            // location is set, gives true.
            if (geoId == 45)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 是否处于俄罗斯
        /// </summary>
        /// <returns></returns>
        public static bool IsRussiaArea()
        {
            int geoId = LocatInternet.GetUserGeoID(LocatInternet.GEOCLASS_NATION);
            //Russia：俄罗斯
            if (geoId == 203)
            {
                return true;
            }
            return false;
        }
        public static bool IsBrazilArea()
        {
            int geoId = LocatInternet.GetUserGeoID(LocatInternet.GEOCLASS_NATION);
            //巴西地区32
            if (geoId == 32)
            {
                return true;
            }
            return false;
        }
        public static bool IsMircTkArgArea()
        {
            int geoId = LocatInternet.GetUserGeoID(LocatInternet.GEOCLASS_NATION);
            //墨西哥166 土耳其235 阿根廷11
            if (geoId == 166 || geoId == 235 || geoId == 11)
            {
                return true;
            }
            return false;
        }
    }
}
