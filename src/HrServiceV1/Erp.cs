/*
 * Read-only access to employee and department rows in the ErpDb database. Both lookups in
 * EmployeeService share one query and one helper. That helper turns no row into a 404 answer, and
 * Database.Run turns an exception into a 500 answer. DeptService lists every department.
 */
using System.Collections.Generic;
using System.Linq;
using BssCoreV2.Constant;
using BssCoreV2.Data;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using Dapper;
using HrServiceV1.ViewModel.Erp;

namespace HrServiceV1.ViewModel.Erp
{
    public class EmployeeViewModel
    {
        public string nik { get; set; }
        public string name { get; set; }
        public string jabatan { get; set; }
        public string dept { get; set; }
        public string departemen { get; set; }
        public string site { get; set; }
    }

    public class DeptViewModel
    {
        public string dept_code { get; set; }
        public string dept_name { get; set; }
    }
}

namespace HrServiceV1.Service.Erp
{
    /// <summary>Reads employees from the company ERP's HR tables.</summary>
    public class EmployeeService
    {
        /// <summary>
        /// The LEFT JOIN keeps an employee whose dept_code has no erp_dept row, with departemen
        /// left null; the trailing WHERE lets callers append further AND conditions.
        /// </summary>
        const string Select = "SELECT e.nik, e.name, e.jabatan, e.dept_code AS dept, d.dept_name AS departemen, e.site FROM erp_employee e LEFT JOIN erp_dept d ON d.dept_code = e.dept_code WHERE e.nik = @nik";

        /// <summary>The employee with that nik; a 404 answer with no Value for a null or unknown nik.</summary>
        public ResultModel<EmployeeViewModel> GetByNik(string nik)
        {
            return Find(Select, new { nik });
        }

        /// <summary>The employee only when he belongs to that dept and site.</summary>
        public ResultModel<EmployeeViewModel> GetNikByDeptSite(string nik, string dept, string site)
        {
            // A nik outside the given dept or site gives the same 404 as an unknown nik, so a
            // caller cannot tell the two cases apart.
            return Find(Select + " AND e.dept_code = @dept AND e.site = @site", new { nik, dept, site });
        }

        static ResultModel<EmployeeViewModel> Find(string sql, object param)
        {
            return Database.Run("ErpDb", AppMessage.CORE_GET_FAIL, db =>
            {
                // Only the first matching row is used; no row yields null, which picks the 404
                // branch.
                var emp = db.QueryFirstOrDefault<EmployeeViewModel>(sql, param);
                return emp == null
                    ? ResultModel<EmployeeViewModel>.Fail(AppRespondCode.STATUS_NOT_FOUND, string.Format(AppMessage.CORE_DATA_NOT_FOUND, "karyawan"))
                    : ResultModel<EmployeeViewModel>.Ok(emp, string.Format(AppMessage.CORE_GET_SUCCESS, "karyawan"));
            });
        }
    }

    public class DeptService
    {
        public ResultModel<List<DeptViewModel>> Get()
        {
            // An empty table gives an Ok answer with an empty list, not a 404.
            return Database.Run("ErpDb", AppMessage.CORE_GET_FAIL, db => ResultModel<List<DeptViewModel>>.Ok(
                db.Query<DeptViewModel>("SELECT dept_code, dept_name FROM erp_dept ORDER BY dept_code").ToList(),
                string.Format(AppMessage.CORE_GET_SUCCESS, "departemen")));
        }
    }
}
