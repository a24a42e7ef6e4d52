/*
 * Fixed lookup tables: HTTP-style status codes for results, site codes with their names, and
 * Indonesian month names.
 */
using System.Collections.Generic;

namespace BssCoreV2.Constant
{
    /// <summary>
    /// Each value is the matching HTTP status number; ResultModel stores it cast to int in
    /// StatusCode.
    /// </summary>
    public enum AppRespondCode
    {
        STATUS_OK = 200,
        STATUS_NO_CONTENT = 204,
        STATUS_BAD_REQUEST = 400,
        STATUS_UNAUTHORIZED = 401,
        STATUS_NOT_FOUND = 404,
        STATUS_CONFLICT = 409,
        STATUS_INTERNAL_ERROR = 500
    }

    public static class AppConstant
    {
        /// <summary>
        /// HomeService.GetPopulationAll builds one tile per key of DcSite, in this order, so a site
        /// missing here never shows on that chart.
        /// </summary>
        public static class SiteCode
        {
            /// <summary>Site code to site name; JKT is the head office.</summary>
            public static readonly Dictionary<string, string> DcSite = new Dictionary<string, string>
            {
                { "JKT", "Head Office Jakarta" },
                { "BPN", "Site Balikpapan" },
                { "SMD", "Site Samarinda" }
            };
        }

        public static class MonthCode
        {
            /// <summary>
            /// Keys are month numbers as strings with no leading zero, so "1" finds Januari but
            /// "01" finds nothing.
            /// </summary>
            public static readonly Dictionary<string, string> DcMonth = new Dictionary<string, string>
            {
                { "1", "Januari" }, { "2", "Februari" }, { "3", "Maret" }, { "4", "April" },
                { "5", "Mei" }, { "6", "Juni" }, { "7", "Juli" }, { "8", "Agustus" },
                { "9", "September" }, { "10", "Oktober" }, { "11", "November" }, { "12", "Desember" }
            };
        }
    }
}
