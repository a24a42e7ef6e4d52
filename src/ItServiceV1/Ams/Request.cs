/*
 * Asset requests, each stored as a row in ams_request plus a matching row in ams_request_detail
 * that holds the uploaded documents and each role's sign-off. GenerateReqNumber gives the number a
 * caller puts on the model before Insert, which writes both rows in one transaction. Get and
 * GetById read the two back joined, with rows limited by the caller's role. Update writes both
 * rows in one transaction and leaves stored values in place for null fields. Every call runs on
 * its own AmsDb connection through Database.Run, so an exception becomes a 500 answer.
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
    public class RequestViewModel
    {
        public string req_number { get; set; }
        public DateTime req_date { get; set; }
        public string req_nik { get; set; }
        public string req_name { get; set; }
        public string req_lvl_desc { get; set; }
        public string req_site { get; set; }
        public string req_dept { get; set; }
        public string type_code { get; set; }
        public string type_name { get; set; }
        public string req_spec { get; set; }
        public string req_acc { get; set; }
        public int req_owning { get; set; }
        public string req_remark { get; set; }
        public string req_status { get; set; }
        public string prev_asset { get; set; }
        public int prev_asset_condition { get; set; }
        public string prev_asset_spec { get; set; }
        public int? asset_recommendation { get; set; }
        public string asset_number { get; set; }
        public string asset_condition { get; set; }
        public int? standard_id { get; set; }
        public string standard_desc { get; set; }
        public string it_processed_by { get; set; }
        public string it_processed_remark { get; set; }
        public string it_sign { get; set; }
        public string it_sign_path { get; set; }
        public string it_encode { get; set; }
        public string hr_processed_by { get; set; }
        public string hr_processed_remark { get; set; }
        public string hr_sign { get; set; }
        public string hr_sign_path { get; set; }
        public string hr_encode { get; set; }
        public int? mp_status { get; set; }
        public string cc_processed_by { get; set; }
        public string cc_sign { get; set; }
        public string cc_sign_path { get; set; }
        public string cc_encode { get; set; }
        public bool? cc_is_process { get; set; }
        public bool? budget_status { get; set; }
        public string budget_year_period { get; set; }
        public string budget_month_period { get; set; }
        public string created_by { get; set; }
        public RequestDetailViewModel req_detail { get; set; }
    }

    public class RequestDetailViewModel
    {
        public string req_number { get; set; }
        public string jobdesc_file { get; set; }
        public string jobdesc_path { get; set; }
        public int? is_upload_jobdesc { get; set; }
        public string so_file { get; set; }
        public string so_path { get; set; }
        public int? is_upload_so { get; set; }
        public string budget_file { get; set; }
        public string budget_path { get; set; }
        public int? is_upload_budget { get; set; }
        public string dept_by { get; set; }
        public string dept_sign { get; set; }
        public string dept_sign_path { get; set; }
        public string dept_sign_encode { get; set; }
        public string pm_by { get; set; }
        public string pm_sign { get; set; }
        public string pm_sign_path { get; set; }
        public string pm_sign_encode { get; set; }
        public string cc_by { get; set; }
        public string cc_sign { get; set; }
        public string cc_sign_path { get; set; }
        public string cc_sign_encode { get; set; }
        public string it_dev_by { get; set; }
        public string it_dev_sign { get; set; }
        public string it_dev_sign_path { get; set; }
        public string it_dev_sign_encode { get; set; }
        public string it_ops_by { get; set; }
        public string it_ops_sign { get; set; }
        public string it_ops_sign_path { get; set; }
        public string it_ops_sign_encode { get; set; }
        public string thinktank_by { get; set; }
        public string thinktank_sign { get; set; }
        public string thinktank_sign_path { get; set; }
        public string thinktank_sign_encode { get; set; }
        public string director_by { get; set; }
        public string director_sign { get; set; }
        public string director_sign_path { get; set; }
        public string director_sign_encode { get; set; }
    }
}

namespace ItServiceV1.Service.Ams
{
    /// <summary>Asset requests and their detail (uploaded documents and each role's sign-off).</summary>
    public class RequestService
    {
        /// <summary>
        /// Roles that see every request; GetById gives SiteRoles their site's requests and
        /// DeptRoles their site's department's requests.
        /// </summary>
        static readonly string[] AllRoles = { "ADM", "SIH", "SHR", "SCC", "CC", "ITD", "ITO", "THT", "DIR" };
        static readonly string[] SiteRoles = { "SIS", "PMS" };
        static readonly string[] DeptRoles = { "KHO", "KST", "KSO", "KSS" };

        // The fields a later step may post; each one left null keeps what is stored.
        static readonly string[] RequestFields = { "req_spec", "req_remark", "asset_recommendation", "asset_number", "asset_condition", "standard_id",
            "it_processed_by", "it_processed_remark", "it_sign", "it_sign_path", "hr_processed_by", "hr_processed_remark", "hr_sign", "hr_sign_path",
            "mp_status", "cc_processed_by", "cc_sign", "cc_sign_path", "cc_is_process", "budget_status", "budget_year_period", "budget_month_period", "req_status" };
        /// <summary>
        /// Insert and Update both build their column and parameter lists from this array, so each
        /// entry serves as a column name and as a RequestDetailViewModel property name.
        /// </summary>
        static readonly string[] DetailFields = { "jobdesc_file", "jobdesc_path", "is_upload_jobdesc", "so_file", "so_path", "is_upload_so",
            "budget_file", "budget_path", "is_upload_budget", "dept_by", "dept_sign", "dept_sign_path", "pm_by", "pm_sign", "pm_sign_path",
            "cc_by", "cc_sign", "cc_sign_path", "it_dev_by", "it_dev_sign", "it_dev_sign_path", "it_ops_by", "it_ops_sign", "it_ops_sign_path",
            "thinktank_by", "thinktank_sign", "thinktank_sign_path", "director_by", "director_sign", "director_sign_path" };

        /// <summary>
        /// The inner JOIN on ams_request_detail leaves out any request without a detail row, so the
        /// two rows must be written together. concat_ws joins the previous asset's name, brand and
        /// model with spaces, skipping nulls, and NULLIF turns an empty result into null.
        /// </summary>
        const string Select = "SELECT r.*, e.name AS req_name, e.jabatan AS req_lvl_desc, t.type_name, s.standard_desc," +
            " NULLIF(concat_ws(' ', a.asset_name, a.asset_merk, a.asset_model), '') AS prev_asset_spec, d.*" +
            " FROM ams_request r JOIN ams_request_detail d ON d.req_number = r.req_number" +
            " LEFT JOIN erp_employee e ON e.nik = r.req_nik LEFT JOIN ams_asset_type t ON t.type_code = r.type_code" +
            " LEFT JOIN ams_standard s ON s.id = r.standard_id LEFT JOIN ams_asset a ON a.asset_num = r.prev_asset";

        /// <summary>REQ-dept-yyyyMM-nnn: unique per department and month, with no "/" since it names a folder.</summary>
        public string GenerateReqNumber(RequestViewModel model)
        {
            // Uses req_date, not the clock: for dept IT, a highest existing REQ-IT-yyyyMM-004
            // gives REQ-IT-yyyyMM-005, and a month with no requests starts at 001.
            var prefix = $"REQ-{model.req_dept}-{model.req_date:yyyyMM}-";
            using (var db = Database.Open("AmsDb"))
                return Database.NextNumber(db, "ams_request", "req_number", prefix);
        }

        public ResultModel<RequestViewModel> Insert(RequestViewModel model, RequestDetailViewModel detail)
        {
            return Database.Run("AmsDb", AppMessage.CORE_SAVE_FAIL, db =>
            {
                // Both inserts take tx; if either fails, disposing the uncommitted transaction
                // rolls both back and Database.Run returns a 500, so no request is left without
                // its detail.
                using (var tx = db.BeginTransaction())
                {
                    db.Execute("INSERT INTO ams_request (req_number, req_date, req_nik, req_site, req_dept, type_code, req_spec, req_acc, req_owning," +
                        " req_remark, prev_asset, prev_asset_condition, created_by) VALUES (@req_number, @req_date, @req_nik, @req_site, @req_dept," +
                        " @type_code, @req_spec, @req_acc, @req_owning, @req_remark, @prev_asset, @prev_asset_condition, @created_by)", model, tx);
                    // The detail row takes its key from the request, so the caller need not set
                    // it; model.req_number must already hold a number, for example from
                    // GenerateReqNumber.
                    detail.req_number = model.req_number;
                    // string.Join with ", @" plus the leading @ makes "@jobdesc_file,
                    // @jobdesc_path, ...", pairing each column with the detail property of the
                    // same name.
                    db.Execute($"INSERT INTO ams_request_detail (req_number, {string.Join(", ", DetailFields)}) VALUES (@req_number, @{string.Join(", @", DetailFields)})", detail, tx);
                    tx.Commit();
                }
                model.req_detail = detail;
                return ResultModel<RequestViewModel>.Ok(model, string.Format(AppMessage.CORE_SAVE_SUCCESS, model.req_number));
            });
        }

        public ResultModel<List<RequestViewModel>> Get(string site, string role, string nik, string dept)
        {
            // A null id drops the number condition in GetById, so every request the role may see
            // is listed.
            return GetById(site, role, nik, dept, null);
        }

        /// <summary>The requests this role may see: some roles all, some their site's, dept heads their site's dept, anyone else its own.</summary>
        public ResultModel<List<RequestViewModel>> GetById(string site, string role, string nik, string dept, string id)
        {
            // A role in none of the arrays, or a null role, sees only the requests it created; for
            // example, KST gets its own site and dept, while SHO gets only its own requests.
            var where = AllRoles.Contains(role) ? "TRUE"
                : SiteRoles.Contains(role) ? "r.req_site = @site"
                : DeptRoles.Contains(role) ? "r.req_site = @site AND r.req_dept = @dept"
                : "r.created_by = @nik";
            return Database.Run("AmsDb", AppMessage.CORE_GET_FAIL, db => ResultModel<List<RequestViewModel>>.Ok(
                db.Query<RequestViewModel, RequestDetailViewModel, RequestViewModel>(
                    $"{Select} WHERE {where} AND (@id IS NULL OR r.req_number = @id) ORDER BY r.req_date DESC",
                    (r, d) => { r.req_detail = d; return r; }, new { site, dept, nik, id }, splitOn: "req_number").ToList(),
                string.Format(AppMessage.CORE_GET_SUCCESS, "pengajuan")));
        }

        /// <summary>Writes each posted field that is not null; signedRole, the role whose signature was just written, becomes the request's status.</summary>
        public ResultModel<RequestViewModel> Update(RequestViewModel model, RequestDetailViewModel detail, string signedRole)
        {
            // The detail row is matched by the request's number, whatever number the posted detail
            // held.
            detail.req_number = model.req_number;
            // An empty or null signedRole leaves req_status null, which KeepStored turns into
            // keeping the stored status; any other value overwrites it.
            model.req_status = string.IsNullOrEmpty(signedRole) ? null : signedRole;
            return Database.Run("AmsDb", AppMessage.CORE_UPDATE_FAIL, db =>
            {
                using (var tx = db.BeginTransaction())
                {
                    // updated_by is filled from the model's created_by; rows counts only the
                    // ams_request update, not the detail update.
                    var rows = db.Execute($"UPDATE ams_request SET {Database.KeepStored(RequestFields)}, updated_by = @created_by," +
                        " updated_at = now() WHERE req_number = @req_number", model, tx);
                    db.Execute($"UPDATE ams_request_detail SET {Database.KeepStored(DetailFields)} WHERE req_number = @req_number", detail, tx);
                    // The transaction commits even when no request row matched; the 404 is decided
                    // afterwards from rows.
                    tx.Commit();
                    return ResultModel<RequestViewModel>.Found(rows, model, string.Format(AppMessage.CORE_UPDATE_SUCCESS, model.req_number), AppMessage.CORE_UPDATE_FAIL, model.req_number);
                }
            });
        }

        public ResultModel<RequestViewModel> Delete(RequestViewModel model, RequestDetailViewModel detail)
        {
            return Database.Run("AmsDb", AppMessage.CORE_DELETE_FAIL, db =>
            {
                // Detail rows are deleted first, outside any transaction; if no request row then
                // matches, the answer is 404 even though the detail delete has already run.
                db.Execute("DELETE FROM ams_request_detail WHERE req_number = @req_number", model);
                return ResultModel<RequestViewModel>.Found(db.Execute("DELETE FROM ams_request WHERE req_number = @req_number", model),
                    model, string.Format(AppMessage.CORE_DELETE_SUCCESS, model.req_number), AppMessage.CORE_DELETE_FAIL, model.req_number);
            });
        }
    }
}
