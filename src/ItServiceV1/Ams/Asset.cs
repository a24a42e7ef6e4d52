/*
 * Asset records and dashboard figures, all read from AmsDb. AssetService lists, numbers, inserts,
 * changes and deletes assets, joining the type name and the user's name into each listed row;
 * every call opens its own connection. HomeService counts assets and requests for the dashboard,
 * fixing its rows to known status names or site codes so each tile shows even with a zero count.
 * Insert writes whatever asset_num the model holds, so a caller sets it first, for example from
 * GenerateNoAset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BssCoreV2.Constant;
using BssCoreV2.Data;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using Dapper;
using ItServiceV1.ViewModel.Ams;

namespace ItServiceV1.ViewModel.Ams
{
    public class AssetViewModel
    {
        public string asset_num { get; set; }
        public string asset_no_pp { get; set; }
        public string asset_no_pb { get; set; }
        public string asset_name { get; set; }
        public string asset_status { get; set; }
        public string used_by { get; set; }
        public string used_by_name { get; set; }
        public string asset_category { get; set; }
        public string type_code { get; set; }
        public string type_name { get; set; }
        public string asset_site { get; set; }
        public string asset_location { get; set; }
        public string asset_model { get; set; }
        public string asset_merk { get; set; }
        public string asset_sn { get; set; }
        public decimal asset_price { get; set; }
        public string asset_photo { get; set; }
        public string asset_photo_path { get; set; }
        public string sn_photo { get; set; }
        public string sn_path { get; set; }
        public string created_by { get; set; }
        public DateTime? created_at { get; set; }
    }

    /// <summary>One figure of a dashboard tile or graph.</summary>
    public class ChartViewModel
    {
        public string name { get; set; }
        public int total { get; set; }
    }
}

namespace ItServiceV1.Service.Ams
{
    public class AssetService
    {
        /// <summary>
        /// The LEFT JOINs keep assets with no known type or no user, leaving type_name or
        /// used_by_name null.
        /// </summary>
        const string Select = "SELECT a.*, t.type_name, e.name AS used_by_name FROM ams_asset a" +
            " LEFT JOIN ams_asset_type t ON t.type_code = a.type_code LEFT JOIN erp_employee e ON e.nik = a.used_by";
        /// <summary>
        /// Insert and Update both build their column and parameter lists from this string, so a
        /// column added here is written by both; the separators must stay exactly ", " because both
        /// split or replace on it.
        /// </summary>
        const string Fields = "asset_no_pp, asset_no_pb, asset_name, asset_status, used_by, asset_category, type_code, asset_site, asset_location," +
            " asset_model, asset_merk, asset_sn, asset_price, asset_photo, asset_photo_path, sn_photo, sn_path";

        /// <summary>The field that a flag says id narrows; no flag (or another) lists all the site's assets.</summary>
        static readonly Dictionary<string, string> Flags = new Dictionary<string, string>
        {
            { "num", "a.asset_num" }, { "type", "a.type_code" }, { "status", "a.asset_status" }
        };

        public ResultModel<List<AssetViewModel>> Get(string site, string flag, string id)
        {
            // Only a column name taken from Flags enters the SQL text, never the flag itself; for
            // example, flag "type" appends " AND a.type_code = @id".
            var narrow = flag != null && Flags.ContainsKey(flag) ? $" AND {Flags[flag]} = @id" : "";
            return List($"{Select} WHERE a.asset_site = @site{narrow} ORDER BY a.asset_num", new { site, id });
        }

        public ResultModel<List<AssetViewModel>> GetByUsedBy(string nik)
        {
            // Not narrowed by site: every asset held by that nik is listed.
            return List($"{Select} WHERE a.used_by = @nik ORDER BY a.asset_num", new { nik });
        }

        /// <summary>site-type-yyyyMM-nnn: unique per site, type and month, with no "/" since it names a folder.</summary>
        public string GenerateNoAset(AssetViewModel model)
        {
            // For site BPN and type code T1, a month with no assets gives BPN-T1-yyyyMM-001, and a
            // highest existing BPN-T1-yyyyMM-007 gives BPN-T1-yyyyMM-008; the month comes from the
            // server clock.
            var prefix = $"{model.asset_site}-{model.type_code}-{DateTime.Now:yyyyMM}-";
            using (var db = Database.Open("AmsDb"))
                return Database.NextNumber(db, "ams_asset", "asset_num", prefix);
        }

        public ResultModel<AssetViewModel> Insert(AssetViewModel model)
        {
            return Database.Run("AmsDb", AppMessage.CORE_SAVE_FAIL, db =>
            {
                // Fields.Replace turns "asset_no_pp, asset_no_pb, ..." into "asset_no_pp,
                // @asset_no_pb, ...", and the leading @ completes the first name, so each column
                // pairs with the model property of the same name.
                db.Execute($"INSERT INTO ams_asset (asset_num, {Fields}, created_by) VALUES (@asset_num, @{Fields.Replace(", ", ", @")}, @created_by)", model);
                return ResultModel<AssetViewModel>.Ok(model, string.Format(AppMessage.CORE_SAVE_SUCCESS, model.asset_num));
            });
        }

        /// <summary>Changes the asset with that number; photos not posted again stay as they are.</summary>
        public ResultModel<AssetViewModel> Update(AssetViewModel model)
        {
            // The four photo columns (asset_photo, asset_photo_path, sn_photo, sn_path) keep the
            // stored value when posted null; asset_sn does not start with sn_, so like every other
            // field it is overwritten, even with null.
            var set = string.Join(", ", Fields.Split(new[] { ", " }, StringSplitOptions.None)
                .Select(f => f.Contains("photo") || f.StartsWith("sn_") ? $"{f} = COALESCE(@{f}, {f})" : $"{f} = @{f}"));
            return Database.Run("AmsDb", AppMessage.CORE_UPDATE_FAIL, db => ResultModel<AssetViewModel>.Found(db.Execute($"UPDATE ams_asset SET {set} WHERE asset_num = @asset_num", model),
                model, string.Format(AppMessage.CORE_UPDATE_SUCCESS, model.asset_num), AppMessage.CORE_UPDATE_FAIL, model.asset_num));
        }

        public ResultModel<AssetViewModel> Delete(AssetViewModel model)
        {
            // Zero rows deleted gives a 404 answer naming asset_num instead of Ok.
            return Database.Run("AmsDb", AppMessage.CORE_DELETE_FAIL, db => ResultModel<AssetViewModel>.Found(db.Execute("DELETE FROM ams_asset WHERE asset_num = @asset_num", model),
                model, string.Format(AppMessage.CORE_DELETE_SUCCESS, model.asset_num), AppMessage.CORE_DELETE_FAIL, model.asset_num));
        }

        static ResultModel<List<AssetViewModel>> List(string sql, object param)
        {
            return Database.Run("AmsDb", AppMessage.CORE_GET_FAIL, db =>
                ResultModel<List<AssetViewModel>>.Ok(db.Query<AssetViewModel>(sql, param).ToList(), string.Format(AppMessage.CORE_GET_SUCCESS, "aset")));
        }
    }

    /// <summary>The dashboard's tiles and graphs.</summary>
    public class HomeService
    {
        /// <summary>The site's assets per status, then the dept's request count at that site.</summary>
        public ResultModel<List<ChartViewModel>> Get(string site, string dept)
        {
            // The status tiles and the request count run on one connection inside one
            // Database.Run, so any failure turns the whole answer into a 500.
            return Chart(db =>
            {
                var tiles = PerStatus(db, site, null, null);
                tiles.Add(new ChartViewModel { name = "Pengajuan", total = db.ExecuteScalar<int>("SELECT COUNT(*) FROM ams_request WHERE req_site = @site AND req_dept = @dept", new { site, dept }) });
                return tiles;
            });
        }

        /// <summary>The site's assets per status, created in that year and month; a null year or month does not narrow.</summary>
        public ResultModel<List<ChartViewModel>> GetGraphStatus(string site, int? year, int? month)
        {
            return Chart(db => PerStatus(db, site, year, month));
        }

        public ResultModel<List<ChartViewModel>> GetPopulationAll()
        {
            return Chart(db =>
            {
                // A null asset_site becomes "" because ToDictionary throws on a null key; counts
                // for sites not in DcSite are dropped, and known sites with no assets show 0.
                var counts = db.Query<ChartViewModel>("SELECT asset_site AS name, COUNT(*)::int AS total FROM ams_asset GROUP BY asset_site").ToDictionary(c => c.name ?? "", c => c.total);
                return AppConstant.SiteCode.DcSite.Keys.Select(s => new ChartViewModel { name = s, total = counts.TryGetValue(s, out var n) ? n : 0 }).ToList();
            });
        }

        /// <summary>The site's requests made in that month, per asset type.</summary>
        public ResultModel<List<ChartViewModel>> GetTotalRequest(string site, int? year, int? month)
        {
            // A request whose type_code has no type row is grouped under the raw code; a null
            // month with a year given counts the whole year.
            return Chart(db => db.Query<ChartViewModel>("SELECT COALESCE(t.type_name, r.type_code) AS name, COUNT(*)::int AS total FROM ams_request r" +
                " LEFT JOIN ams_asset_type t ON t.type_code = r.type_code WHERE r.req_site = @site" +
                " AND (@year IS NULL OR EXTRACT(YEAR FROM r.req_date) = @year) AND (@month IS NULL OR EXTRACT(MONTH FROM r.req_date) = @month)" +
                " GROUP BY 1 ORDER BY 1", new { site, year, month }).ToList());
        }

        static List<ChartViewModel> PerStatus(System.Data.IDbConnection db, string site, int? year, int? month)
        {
            // Rows with a null status are filtered out before ToDictionary, which would throw on a
            // null key.
            var counts = db.Query<ChartViewModel>("SELECT asset_status AS name, COUNT(*)::int AS total FROM ams_asset WHERE asset_site = @site" +
                " AND (@year IS NULL OR EXTRACT(YEAR FROM created_at) = @year) AND (@month IS NULL OR EXTRACT(MONTH FROM created_at) = @month)" +
                " GROUP BY asset_status", new { site, year, month }).Where(c => c.name != null).ToDictionary(c => c.name, c => c.total);
            // Counts are looked up by the status names in DcItStatus, so the result always has
            // four entries in that order, and an asset_status that is not one of those names is
            // not counted.
            return ITConstant.AssetStatusCode.DcItStatus.Values.Select(s => new ChartViewModel { name = s, total = counts.TryGetValue(s, out var n) ? n : 0 }).ToList();
        }

        static ResultModel<List<ChartViewModel>> Chart(Func<System.Data.IDbConnection, List<ChartViewModel>> work)
        {
            // Every chart answer carries the same dashboard message; an exception inside work
            // becomes a 500 through Database.Run.
            return Database.Run("AmsDb", AppMessage.CORE_GET_FAIL, db => ResultModel<List<ChartViewModel>>.Ok(work(db), string.Format(AppMessage.CORE_GET_SUCCESS, "dashboard")));
        }
    }
}
