/*
 * Exposes JSON endpoints under api/user for listing accesses, looking up employees and
 * departments, creating, updating and resetting accesses, and changing a password. Each action
 * hands its input to one of three services and wraps what comes back in a JsonResult. The three
 * write actions first call MayManage, which reads the session role. If it refuses, they return a
 * failed result from Refused and skip the service; if it allows, they stamp the session user id
 * into the model before the call. Get and the write actions read session values, so they need a
 * logged-in session.
 */
using BssCoreV2.Constant;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using ItServiceV1.ViewModel.General;
using ItServiceV1.Service.General;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using HrServiceV1.Service.Erp;
using HrServiceV1.ViewModel.Erp;

namespace ITSM.Controllers.api
{
    [RoutePrefix("api/user")]
    public class AccessApiController : Controller
    {
        private AccessService _svc;
        private EmployeeService _empSvc;
        private DeptService _deptSvc;
        /// <summary>
        /// The parameterless constructor builds its own service instances, while the other overload
        /// uses instances supplied by the caller.
        /// </summary>
        public AccessApiController()
        {
            _svc = new AccessService();
            _empSvc = new EmployeeService();
            _deptSvc = new DeptService();
        }

        public AccessApiController(AccessService svc, EmployeeService empSvc, DeptService deptSvc)
        {
            _svc = svc;
            _empSvc = empSvc;
            _deptSvc = deptSvc;

        }

        #region .. "REST Query SQL"
        [HttpPost, Route("get")]
        public ActionResult Get(string site, string dept)
        {
            // The caller's own session site goes in as the first argument alongside the requested
            // site and department, and the service receives the literal Ams as the last argument.
            var by = Session["site"].ToString();
            var result = _svc.Get(by, site, dept, "Ams");
            // MaxJsonLength at int.MaxValue lifts the serializer's default size cap, so large
            // result lists serialize instead of throwing.
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }
        #endregion

        #region .. "REST Query HR"
        [HttpPost, Route("get/emp")]
        public ActionResult GetByNik(string nik)
        {
            var result = _empSvc.GetByNik(nik);
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }
        #endregion

        #region .. "REST Query HR"
        [HttpPost, Route("get/dept")]
        public ActionResult GetDept()
        {
            var result = _deptSvc.Get();
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }
        #endregion

        #region ".. REST Query CUD"
        [HttpPost, Route("insert")]
        public ActionResult Insert(AccessViewModel model)
        {
            if (!MayManage()) return Refused();
            // Overwrites any created_by the client posted, so the recorded author is always the
            // session user.
            model.created_by = Session["nik"].ToString();
            var result = _svc.Insert(model);
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }

        [HttpPost, Route("update")]
        public ActionResult Update(AccessViewModel model)
        {
            if (!MayManage()) return Refused();
            // Update records the session user in created_by in the same way.
            model.created_by = Session["nik"].ToString();
            var result = _svc.Update(model);
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }

        [HttpPost, Route("reset")]
        public ActionResult ResetPass(AccessViewModel model)
        {
            if (!MayManage()) return Refused();
            model.created_by = Session["nik"].ToString();
            var result = _svc.ResetPassword(model);
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }

        [HttpPost, Route("changepass")]
        public ActionResult ChangePass(LoginViewModel model)
        {
            // Passes the posted model straight to the service, without the AmsAut check or a
            // session stamp.
            var result = _svc.ChangePassword(model);
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }

        #endregion

        /// <summary>Granting, changing and resetting accesses takes the access page's code AmsAut.</summary>
        private bool MayManage()
        {
            // The null check short-circuits, so a session without a role yields false instead of
            // reaching ToString.
            return Session["role_id"] != null && ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()].Contains("AmsAut");
        }

        private ActionResult Refused()
        {
            // The refusal travels in the body: the failed ResultModel carries the unauthorized
            // code and a message naming the AmsAut menu entry from DcMenu, while the HTTP response
            // itself is an ordinary JSON reply.
            var result = ResultModel<AccessViewModel>.Fail(AppRespondCode.STATUS_UNAUTHORIZED, string.Format(AppMessage.CORE_ACCESS_INVALID, ITConstant.AmsMenuCode.DcMenu["AmsAut"]));
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }
    }
}
