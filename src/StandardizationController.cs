/*
 * Serves the standardization page. Index first requires a logged-in session, then checks the
 * user's role against a table of allowed submenu codes. It either renders the view with a site
 * list or redirects with an alert in TempData. GetListSite builds that site list from the
 * site-code table.
 */
using BssCoreV2.Constant;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using ITSM;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using BssCoreV2;



namespace ITSM.Controllers
{
    [RoutePrefix("standarisasi")]
    public class StandardizationController : Controller
    {
        [Route("")]
        public ActionResult Index()
        {
            ViewBag.Page = "Standarisasi";
            // A missing "nik" session value counts as not logged in.
            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }
            var access = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];
            // Access requires "AmsStd" among the submenu codes mapped to the session's role_id.
            if (access.Any(x => x == "AmsStd"))
            {
                ViewBag.Site = GetListSite();
                return View();
            }
            else
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
                return RedirectToAction("", "");
            }
        }

        public Dictionary<string,string> GetListSite()
        {
            Dictionary<string, string> Site = new Dictionary<string, string>();
            // Each site-code pair is copied into a new dictionary, which Index passes to the view
            // as ViewBag.Site.
            foreach (var item in AppConstant.SiteCode.DcSite)
            {
                Site.Add(item.Key, item.Value);
            }
            return Site;
        }

    }
}
