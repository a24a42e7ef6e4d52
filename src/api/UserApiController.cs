/*
 * Handles login and role selection through JSON endpoints under api/user, keeping the signed-in
 * user's identity and chosen role in the ASP.NET session. Login has to come first: on success it
 * writes nik, name, site, dept and jab into Session. The role endpoints then read nik from the
 * session rather than from the request body. GetRole lists the roles for that nik, and SetRole
 * accepts a role only if that same list contains it, then records role_id and role_name.
 */
using BssCoreV2.Constant;
using BssCoreV2.Extension;
using ItServiceV1.Service.General;
using ItServiceV1.ViewModel.Ams;
using ItServiceV1.ViewModel.General;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ITSM.Controllers.api
{
    [RoutePrefix("api/user")]
    public class UserApiController : Controller
    {
        AuthenticationService _svc;
        public UserApiController()
        {
            _svc = new AuthenticationService();

        }

        public UserApiController(AuthenticationService svc) { _svc = svc; }


        [HttpPost]
        [Route("login")]
        public ActionResult Login(LoginViewModel model)
        {
            var result = _svc.Login(model);
            // The session is written only on a STATUS_OK result; a failed login leaves any earlier
            // session values in place.
            if (result.StatusCode == (int)AppRespondCode.STATUS_OK)
            {
                // The nik key holds the username the client submitted, while the other keys come
                // from the service's returned user.
                Session["nik"] = model.username;
                Session["name"] = result.Value.name;
                Session["site"] = result.Value.site;
                Session["dept"] = result.Value.dept;
                Session["jab"] = result.Value.jab;
            }
            var json = new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
            return json;
        }

        [HttpPost]
        [Route("getrole")]
        public ActionResult GetRole(LoginViewModel model)
        {
            // The bound model is ignored; if no one is logged in, null is passed to the service.
            var result = _svc.GetRoleByNik(Session["nik"]?.ToString());

            var json = new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
            return json;
        }

        [HttpPost]
        [Route("setrole")]
        public ActionResult SetRole(LoginViewModel model)
        {
            // Built locally, and its Value is never set, so the response carries only a status
            // code and message.
            var result = new ResultModel<LoginViewModel>();
            // A missing or empty role is rejected before any session or service lookup happens.
            if (model.role_id == null || model.role_id == "")
            {
                result.StatusCode = (int)AppRespondCode.STATUS_INTERNAL_ERROR;
                result.StatusMessage = "Role belum dipilih";
            }
            else if (Session["nik"] == null || _svc.GetRoleByNik(Session["nik"].ToString()).Value?.Any(r => r.role_id == model.role_id) != true)
            {
                // Reached when there is no session nik, or when the role list is null or lacks
                // role_id; the null check runs first, so ToString is never called on a missing
                // value.
                result.StatusCode = (int)AppRespondCode.STATUS_UNAUTHORIZED;
                result.StatusMessage = "Role tidak dimiliki";
            }
            else
            {
                Session["role_id"] = model.role_id;
                // The display name comes from a constant access table keyed by role_id, looked up
                // only after ownership is confirmed.
                Session["role_name"] = ITConstant.AccessItCode.DcItAccess[model.role_id];
                result.StatusCode = (int)AppRespondCode.STATUS_OK;
                result.StatusMessage = "Selamat Datang";
            }
            var json = new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
            return json;
        }
    }
}
