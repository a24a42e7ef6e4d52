/*
 * Reads and writes rows of ams_standard in the AmsDb database with Dapper. Each call goes to
 * Database.Run with its failure message and is answered with a ResultModel. The view model serves
 * as both the parameter object and the mapped row, so its property names have to match the column
 * and parameter names.
 */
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
    public class StandardizationViewModel
    {
        public int? id { get; set; }
        public string standard_site { get; set; }
        public string standard_dept { get; set; }
        public string type_code { get; set; }
        public string type_name { get; set; }
        public string standard_desc { get; set; }
    }
}

namespace ItServiceV1.Service.Ams
{
    /// <summary>The standard asset specification of each department and asset type.</summary>
    public class StandardizationService
    {
        public ResultModel<List<StandardizationViewModel>> Get(string dept, string id)
        {
            // A blank dept or id becomes null, which turns that filter off. For example, dept ""
            // with id "7" gives row 7 from any dept. A non-numeric id makes int.Parse throw inside
            // the callback. The LEFT JOIN keeps a row whose type_code has no asset type, with
            // type_name null.
            return Database.Run("AmsDb", AppMessage.CORE_GET_FAIL, db => ResultModel<List<StandardizationViewModel>>.Ok(
                db.Query<StandardizationViewModel>(
                    "SELECT s.*, t.type_name FROM ams_standard s LEFT JOIN ams_asset_type t ON t.type_code = s.type_code" +
                    " WHERE (@dept IS NULL OR s.standard_dept = @dept) AND (@id IS NULL OR s.id = @id) ORDER BY s.id",
                    new { dept = string.IsNullOrEmpty(dept) ? null : dept, id = string.IsNullOrEmpty(id) ? (int?)null : int.Parse(id) }).ToList(),
                string.Format(AppMessage.CORE_GET_SUCCESS, "standarisasi")));
        }

        public ResultModel<StandardizationViewModel> Insert(StandardizationViewModel model)
        {
            return Database.Run("AmsDb", AppMessage.CORE_SAVE_FAIL, db =>
            {
                // RETURNING id gives the new key, which is stored on the model so the caller gets
                // it back. type_name is not written.
                model.id = db.ExecuteScalar<int>("INSERT INTO ams_standard (standard_site, standard_dept, type_code, standard_desc)" +
                    " VALUES (@standard_site, @standard_dept, @type_code, @standard_desc) RETURNING id", model);
                return ResultModel<StandardizationViewModel>.Ok(model, string.Format(AppMessage.CORE_SAVE_SUCCESS, "standarisasi"));
            });
        }

        public ResultModel<StandardizationViewModel> Update(StandardizationViewModel model)
        {
            // standard_site is not in the SET list, so it keeps its inserted value. The
            // affected-row count and model.id go to Found with both messages.
            return Database.Run("AmsDb", AppMessage.CORE_UPDATE_FAIL, db => ResultModel<StandardizationViewModel>.Found(db.Execute("UPDATE ams_standard SET standard_dept = @standard_dept," +
                    " type_code = @type_code, standard_desc = @standard_desc WHERE id = @id", model), model, string.Format(AppMessage.CORE_UPDATE_SUCCESS, "standarisasi"), AppMessage.CORE_UPDATE_FAIL, model.id));
        }

        public ResultModel<StandardizationViewModel> Delete(StandardizationViewModel model)
        {
            return Database.Run("AmsDb", AppMessage.CORE_DELETE_FAIL, db => ResultModel<StandardizationViewModel>.Found(db.Execute("DELETE FROM ams_standard WHERE id = @id", model),
                model, string.Format(AppMessage.CORE_DELETE_SUCCESS, "standarisasi"), AppMessage.CORE_DELETE_FAIL, model.id));
        }
    }
}
