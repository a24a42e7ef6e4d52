/*
 * Manages role grants in it_access and login passwords in it_user, both in AmsDb, for the app key
 * AuthenticationService.App. Insert checks the role, asks HrServiceV1's EmployeeService for the
 * nik, and gives a nik new to the app an it_user row before adding the grant. ResetPassword and
 * ChangePassword both go through SetPassword, which stores AuthenticationService.Hash of the text.
 * Get limits rows by the caller's own site and maps role codes to names through ITConstant.
 */
using System.Collections.Generic;
using System.Linq;
using BssCoreV2.Constant;
using BssCoreV2.Data;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using Dapper;
using HrServiceV1.Service.Erp;
using ItServiceV1.ViewModel.General;

namespace ItServiceV1.ViewModel.General
{
    public class AccessViewModel
    {
        public int? id { get; set; }
        public string nik { get; set; }
        public string name { get; set; }
        public string role_id { get; set; }
        public string role_name { get; set; }
        public string site { get; set; }
        public string dept { get; set; }
        public string created_by { get; set; }
    }
}

namespace ItServiceV1.Service.General
{
    /// <summary>Who holds which role, at which site and dept, in an app; and their passwords.</summary>
    public class AccessService
    {
        /// <summary>
        /// Shared with AuthenticationService, so the grants and passwords written here are the same
        /// rows Login and GetRoleByNik read.
        /// </summary>
        const string App = AuthenticationService.App;

        /// <summary>A user whose own site (by) is the head office JKT sees every site, any other only its own.</summary>
        public ResultModel<List<AccessViewModel>> Get(string by, string site, string dept, string app)
        {
            return Database.Run("AmsDb", AppMessage.CORE_GET_FAIL, db =>
            {
                // The app filter uses the app argument, not App. by is compared with 'JKT' in SQL:
                // by "JKT" drops the site limit, while by "SBY" keeps only rows with site "SBY". A
                // site argument then narrows further. name is null for a nik missing from
                // erp_employee.
                var list = db.Query<AccessViewModel>("SELECT a.id, a.nik, e.name, a.role_id, a.site, a.dept, a.created_by" +
                    " FROM it_access a LEFT JOIN erp_employee e ON e.nik = a.nik WHERE a.app = @app" +
                    " AND (@by = 'JKT' OR a.site = @by) AND (@site IS NULL OR a.site = @site) AND (@dept IS NULL OR a.dept = @dept) ORDER BY a.nik, a.role_id",
                    new { app, by, site = string.IsNullOrEmpty(site) ? null : site, dept = string.IsNullOrEmpty(dept) ? null : dept }).ToList();
                // A role_id with no entry in DcItAccess shows its own code as role_name.
                list.ForEach(a => a.role_name = ITConstant.AccessItCode.DcItAccess.TryGetValue(a.role_id, out var n) ? n : a.role_id);
                return ResultModel<List<AccessViewModel>>.Ok(list, string.Format(AppMessage.CORE_GET_SUCCESS, "akses"));
            });
        }

        /// <summary>The nik must be an HR employee and may not hold the role twice; a nik new to the app gets its nik as password.</summary>
        public ResultModel<AccessViewModel> Insert(AccessViewModel model)
        {
            // Both checks run before AmsDb is opened. A null Value from the HR lookup means the
            // nik is unknown there and gives a not-found result.
            if (string.IsNullOrEmpty(model.role_id))
                return ResultModel<AccessViewModel>.Fail(AppRespondCode.STATUS_BAD_REQUEST, string.Format(AppMessage.CORE_SAVE_FAIL, string.Format(AppMessage.CORE_DATA_EMPTY, "Role")));
            if (new EmployeeService().GetByNik(model.nik).Value == null)
                return ResultModel<AccessViewModel>.Fail(AppRespondCode.STATUS_NOT_FOUND, string.Format(AppMessage.CORE_SAVE_FAIL, string.Format(AppMessage.CORE_DATA_NOT_FOUND, model.nik)));

            return Database.Run("AmsDb", AppMessage.CORE_SAVE_FAIL, db =>
            {
                // The duplicate check covers nik, app and role only. One nik may hold several
                // roles, but each role only once, whatever its site and dept.
                if (db.ExecuteScalar<int>("SELECT COUNT(*) FROM it_access WHERE nik = @nik AND app = @App AND role_id = @role_id", new { model.nik, App, model.role_id }) > 0)
                    return ResultModel<AccessViewModel>.Fail(AppRespondCode.STATUS_CONFLICT, string.Format(AppMessage.CORE_SAVE_FAIL, string.Format(AppMessage.CORE_DATA_EXIST, model.nik + " " + model.role_id)));
                // When this insert collides with an existing it_user row, ON CONFLICT DO NOTHING
                // keeps the stored password. So a second role does not reset it, and only a new
                // nik starts with the hash of itself.
                db.Execute("INSERT INTO it_user (nik, app, password) VALUES (@nik, @App, @hash) ON CONFLICT DO NOTHING",
                    new { model.nik, App, hash = AuthenticationService.Hash(model.nik) });
                model.id = db.ExecuteScalar<int>("INSERT INTO it_access (nik, app, role_id, site, dept, created_by) VALUES (@nik, @App, @role_id, @site, @dept, @created_by) RETURNING id",
                    new { model.nik, App, model.role_id, model.site, model.dept, model.created_by });
                return ResultModel<AccessViewModel>.Ok(model, string.Format(AppMessage.CORE_SAVE_SUCCESS, "akses"));
            });
        }

        public ResultModel<AccessViewModel> Update(AccessViewModel model)
        {
            return Database.Run("AmsDb", AppMessage.CORE_UPDATE_FAIL, db =>
                ResultModel<AccessViewModel>.Found(db.Execute("UPDATE it_access SET role_id = @role_id, site = @site, dept = @dept WHERE id = @id", model),
                    model, string.Format(AppMessage.CORE_UPDATE_SUCCESS, "akses"), AppMessage.CORE_UPDATE_FAIL, model.id));
        }

        /// <summary>Sets that nik's password back to its nik.</summary>
        public ResultModel<AccessViewModel> ResetPassword(AccessViewModel model)
        {
            return ResultModel<AccessViewModel>.Found(SetPassword(model.nik, model.nik, null),
                model, string.Format(AppMessage.CORE_UPDATE_SUCCESS, "password"), AppMessage.CORE_UPDATE_FAIL, model.nik);
        }

        /// <summary>The old password must match and the new one must not be empty.</summary>
        public ResultModel<LoginViewModel> ChangePassword(LoginViewModel model)
        {
            // model.password ?? "" turns a missing old password into the hash of an empty string,
            // which must then match; null would skip the check. A count of 0, from a wrong old
            // password or an unknown username, is reported as unauthorised.
            if (string.IsNullOrEmpty(model.new_password))
                return ResultModel<LoginViewModel>.Fail(AppRespondCode.STATUS_BAD_REQUEST, string.Format(AppMessage.CORE_UPDATE_FAIL, string.Format(AppMessage.CORE_DATA_EMPTY, "Password baru")));
            return SetPassword(model.username, model.new_password, model.password ?? "") == 0
                ? ResultModel<LoginViewModel>.Fail(AppRespondCode.STATUS_UNAUTHORIZED, string.Format(AppMessage.CORE_UPDATE_FAIL, "Password lama salah"))
                : ResultModel<LoginViewModel>.Ok(null, string.Format(AppMessage.CORE_UPDATE_SUCCESS, "password"));
        }

        /// <summary>Rows changed; with an old password, only where it matches.</summary>
        static int SetPassword(string nik, string password, string old)
        {
            // With old null the @old IS NULL branch matches that nik and app unconditionally.
            // Otherwise the stored text must equal Hash(old); for example, old "abc" updates only
            // when password holds Hash("abc").
            using (var db = Database.Open("AmsDb"))
                return db.Execute("UPDATE it_user SET password = @hash WHERE nik = @nik AND app = @App AND (@old IS NULL OR password = @old)",
                    new { nik, App, hash = AuthenticationService.Hash(password), old = old == null ? null : AuthenticationService.Hash(old) });
        }
    }
}
