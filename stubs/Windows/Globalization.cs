// Stand-in for WinRT Windows.Globalization.GeographicRegion, handed on to .NET's RegionInfo.
using System;
using System.Globalization;

namespace Windows.Globalization
{
    public class GeographicRegion
    {
        private readonly RegionInfo _region;

        /// <summary>The user's home region.</summary>
        public GeographicRegion()
        {
            // RegionInfo.CurrentRegion follows the current culture's region, which can differ from
            // WinRT's home-region setting.
            _region = RegionInfo.CurrentRegion;
        }

        public GeographicRegion(string geographicRegionCode)
        {
            _region = new RegionInfo(geographicRegionCode);
        }

        public string CodeTwoLetter => _region.TwoLetterISORegionName;

        public static bool IsSupported(string geographicRegionCode)
        {
            try
            {
                new RegionInfo(geographicRegionCode);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
