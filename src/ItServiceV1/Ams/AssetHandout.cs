/*
 * Stores and lists hand-over letters in AmsDb. Get joins each letter to its request, asset, type
 * and the IT processor's name, and limits rows by the user's site. Insert either numbers and
 * inserts a new letter or updates an existing one, depending on whether handout_number is set.
 * Both paths write the same columns, listed in Fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BssCoreV2.Data;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using Dapper;
using ItServiceV1.ViewModel.Ams;

namespace ItServiceV1.ViewModel.Ams
{
    public class AssetHandoutViewModel
    {
        public string handout_number { get; set; }
        public DateTime? handout_date { get; set; }
        public string asset_code { get; set; }
        public string asset_name { get; set; }
        public string asset_spec { get; set; }
        public string type_name { get; set; }
        public string req_number { get; set; }
        public string req_dept { get; set; }
        public string user_accept_by { get; set; }
        public string it_process_by { get; set; }
        public string it_process_name { get; set; }
        public string it_process_remark { get; set; }
        public string it_sign_name { get; set; }
        public string it_sign_path { get; set; }
        public string it_sign_encode { get; set; }
        public string user_sign_name { get; set; }
        public string user_sign_path { get; set; }
        public string user_sign_encode { get; set; }
        public string created_by { get; set; }
    }
}

namespace ItServiceV1.Service.Ams
{
    /// <summary>Hand-over letters (berita acara serah terima) of assets given out for requests.</summary>
    public class AssetHandoutService
    {
        /// <summary>
        /// Serve both as column names and as AssetHandoutViewModel property names for Dapper; on
        /// the update path, each one posted null keeps its stored value.
        /// </summary>
        static readonly string[] Fields = { "handout_date", "asset_code", "asset_spec", "req_number", "req_dept", "user_accept_by",
            "it_process_by", "it_process_remark", "it_sign_name", "it_sign_path", "user_sign_name", "user_sign_path" };

        /// <summary>The letters of that site, by dept when given; a user outside the head office JKT sees only its own site.</summary>
        public ResultModel<List<AssetHandoutViewModel>> Get(string userSite, string site, string dept)
        {
            // The inner JOIN drops letters whose req_number has no request. A user at JKT sees any
            // site; any other user gets rows only when site equals his own, so userSite BPN asking
            // for SMD gets an empty list. An empty dept is sent as null so it does not narrow.
            return Database.Run("AmsDb", AppMessage.CORE_GET_FAIL, db => ResultModel<List<AssetHandoutViewModel>>.Ok(db.Query<AssetHandoutViewModel>(
                "SELECT h.*, a.asset_name, t.type_name, e.name AS it_process_name FROM ams_handout h" +
                " JOIN ams_request r ON r.req_number = h.req_number LEFT JOIN ams_asset a ON a.asset_num = h.asset_code" +
                " LEFT JOIN ams_asset_type t ON t.type_code = a.type_code LEFT JOIN erp_employee e ON e.nik = h.it_process_by" +
                " WHERE r.req_site = @site AND (@userSite = 'JKT' OR r.req_site = @userSite) AND (@dept IS NULL OR h.req_dept = @dept)" +
                " ORDER BY h.handout_number", new { userSite, site, dept = string.IsNullOrEmpty(dept) ? null : dept }).ToList(),
                string.Format(AppMessage.CORE_GET_SUCCESS, "serah terima")));
        }

        /// <summary>A model without handout_number is a new letter and gets BAST-yyyyMM-nnn; one with a number has its posted fields saved onto that letter.</summary>
        public ResultModel<AssetHandoutViewModel> Insert(AssetHandoutViewModel model)
        {
            return Database.Run("AmsDb", AppMessage.CORE_SAVE_FAIL, db =>
            {
                if (!string.IsNullOrEmpty(model.handout_number))
                {
                    // An unknown handout_number gives a 404 answer in the save-fail format instead
                    // of inserting a new letter.
                    return ResultModel<AssetHandoutViewModel>.Found(db.Execute($"UPDATE ams_handout SET {Database.KeepStored(Fields)} WHERE handout_number = @handout_number", model),
                        model, string.Format(AppMessage.CORE_UPDATE_SUCCESS, model.handout_number), AppMessage.CORE_SAVE_FAIL, model.handout_number);
                }
                // The number's month comes from the server clock, not from handout_date; numbering
                // and insert share one connection but run without a transaction.
                model.handout_number = Database.NextNumber(db, "ams_handout", "handout_number", $"BAST-{DateTime.Now:yyyyMM}-");
                // A posted date is kept; only a missing one defaults to today.
                model.handout_date = model.handout_date ?? DateTime.Today;
                db.Execute($"INSERT INTO ams_handout (handout_number, {string.Join(", ", Fields)}, created_by) VALUES (@handout_number, @{string.Join(", @", Fields)}, @created_by)", model);
                return ResultModel<AssetHandoutViewModel>.Ok(model, string.Format(AppMessage.CORE_SAVE_SUCCESS, model.handout_number));
            });
        }
    }
}
