/*
 * Handles the login routes. Opening the login page clears the whole session, which signs out any
 * current user. The role page needs "nik" in the session and otherwise redirects back to login
 * with an alert kept in TempData.
 */
using System;
using System.Web;
using System.Web.Mvc;
using BssCoreV2.Constant;
using BssCoreV2.Localization;
using System.Data.SqlClient;
using System.Web.Security;
using System.Net.Http.Headers;
using System.Net.Http;

namespace ITSM.Controllers
{
    [RoutePrefix("login")]
    public class LoginController : Controller
    {
        [Route("")]
        public ActionResult Index()
        {
            Session.Clear();
            return View();
        }

        [Route("role")]
        public ActionResult Role()
        {
            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }
            else
            {
                return View();
            }
        }
    }
}
