/*
 * Menu codes, role codes and asset statuses for the asset app. DcAccessMenu maps each role to one
 * of six shared menu lists. DcAccessSubMenu is that very same dictionary, so both give the same
 * answer for every role. DcItAccess holds the same seventeen role codes, each with a display name.
 */
using System.Collections.Generic;

namespace BssCoreV2.Constant
{
    public static class ITConstant
    {
        public static class AmsMenuCode
        {
            public static readonly Dictionary<string, string> DcMenu = new Dictionary<string, string>
            {
                { "AmsDbo", "Dashboard" },
                { "AmsTyp", "Tipe Aset" },
                { "AmsStd", "Standarisasi" },
                { "AmsAut", "Autentikasi" },
                { "AmsChg", "Ganti Password" },
                { "AmsReq", "Pengajuan" },
                { "AmsRdt", "Detail Pengajuan" },
                { "AmsRva", "Validasi Pengajuan" },
                { "AmsHdo", "B.A Serah Terima" },
                { "AmsBdo", "B.A Kerusakan" }
            };

            /// <summary>
            /// Built from DcMenu's keys, so it must stay below DcMenu: static initializers run in
            /// text order, and above it DcMenu would still be null and the type would fail to
            /// initialize.
            /// </summary>
            static readonly List<string> All = new List<string>(DcMenu.Keys);
            /// <summary>
            /// Holds the same ten codes as All but is listed by hand, so a menu added to DcMenu
            /// reaches ADM through All and not the IT roles.
            /// </summary>
            static readonly List<string> It = new List<string> { "AmsDbo", "AmsTyp", "AmsStd", "AmsAut", "AmsChg", "AmsReq", "AmsRdt", "AmsRva", "AmsHdo", "AmsBdo" };
            /// <summary>
            /// Several roles share each of these list instances, so changing one list at run time
            /// changes what every role mapped to it sees.
            /// </summary>
            static readonly List<string> Head = new List<string> { "AmsChg", "AmsReq", "AmsRdt", "AmsRva", "AmsHdo", "AmsBdo" };
            static readonly List<string> Staff = new List<string> { "AmsChg", "AmsReq", "AmsRdt", "AmsHdo" };
            static readonly List<string> Approver = new List<string> { "AmsChg", "AmsReq", "AmsRdt", "AmsRva" };
            static readonly List<string> Executive = new List<string> { "AmsDbo", "AmsChg", "AmsRdt", "AmsRva" };

            /// <summary>Role code to the menus it sees; only roles holding AmsDbo get the dashboard, and every role without it holds AmsReq.</summary>
            public static readonly Dictionary<string, List<string>> DcAccessMenu = new Dictionary<string, List<string>>
            {
                { "ADM", All }, { "SIH", It }, { "SIS", It },
                { "SHO", Staff }, { "SSS", Staff },
                { "KHO", Head }, { "KSO", Head }, { "KST", Head }, { "KSS", Head }, { "PMS", Head },
                { "SHR", Approver }, { "SCC", Approver }, { "CC", Approver }, { "ITD", Approver },
                { "ITO", Approver }, { "THT", Executive }, { "DIR", Executive }
            };

            /// <summary>Role code to the pages it may open.</summary>
            public static readonly Dictionary<string, List<string>> DcAccessSubMenu = DcAccessMenu;
        }

        public static class AccessItCode
        {
            /// <summary>
            /// Holds the same role codes as the keys of DcAccessMenu, each with a display name.
            /// </summary>
            public static readonly Dictionary<string, string> DcItAccess = new Dictionary<string, string>
            {
                { "ADM", "Administrator" },
                { "SIH", "Staff IT Head Office" },
                { "SIS", "Staff IT Site" },
                { "SHO", "Staff Head Office" },
                { "SSS", "Staff Site" },
                { "KHO", "Kepala Departemen Head Office" },
                { "KSO", "Kepala Seksi Head Office" },
                { "KST", "Kepala Teknik Site" },
                { "KSS", "Kepala Seksi Site" },
                { "PMS", "Project Manager Site" },
                { "SHR", "Staff HR" },
                { "SCC", "Staff Cost Control" },
                { "CC", "Cost Control" },
                { "ITD", "Kasie IT Dev" },
                { "ITO", "Kasie IT Ops" },
                { "THT", "Thinktank" },
                { "DIR", "Direktur" }
            };
        }

        public static class AssetStatusCode
        {
            /// <summary>
            /// HomeService counts assets against these names rather than the numeric keys, and
            /// shows its tiles in this order.
            /// </summary>
            public static readonly Dictionary<string, string> DcItStatus = new Dictionary<string, string>
            {
                { "1", "Tersedia" },
                { "2", "Digunakan" },
                { "3", "Perbaikan" },
                { "4", "Rusak" }
            };
        }
    }
}
