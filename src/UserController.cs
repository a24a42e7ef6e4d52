/*
 * Serves two session-guarded MVC pages, the access page at auth and the change-password page at
 * auth/changepass, and fills both with site and access pick-lists. Each action first requires a
 * user id in session. It then looks up the menu codes granted to the session role and shows the
 * view only if the action's own code is among them; otherwise it stores an alert in TempData and
 * redirects. GetListSite copies the shared site table, and GetListAccess narrows the access table
 * by the session role and site, so both expect a logged-in session.
 */
using BssCoreV2.Constant;
using BssCoreV2.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ITSM.Controllers
{
    [RoutePrefix("auth")]
    public class UserController : Controller
    {
        [Route("")]
        public ActionResult Index()
        {
            // Set before the checks so the access-denied alert further down can name the page.
            ViewBag.Page = "Autentikasi";
            // A missing user id means no login, and the alert goes through TempData so it survives
            // the redirect to the login page.
            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }

            // The session role's list of granted sub-menu codes, which must contain AmsAut for
            // this page to open.
            var menu = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];

            if (menu.Any(x => x == "AmsAut"))
            {
                ViewBag.Site = GetListSite();
                ViewBag.Access = GetListAccess();

                return View();
            }

            TempData["TempAlert"] = string.Format(AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
            return RedirectToAction("", "");
        }

        [Route("changepass")]
        public ActionResult GantiPass()
        {
            ViewBag.Page = "Ganti Password";
            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }

            var menu = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];

            // Same gate as Index but with the code AmsChg, so a role can be granted either page
            // without the other.
            if (menu.Any(x => x == "AmsChg"))
            {
                ViewBag.Site = GetListSite();
                ViewBag.Access = GetListAccess();

                return View();
            }

            TempData["TempAlert"] = string.Format(AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
            return RedirectToAction("", "");
        }

        public Dictionary<string, string> GetListSite()
        {
            // A fresh dictionary, so whatever the view does with it leaves the shared constant
            // untouched.
            var site = new Dictionary<string, string>();

            foreach (var item in AppConstant.SiteCode.DcSite)
            {
                site.Add(item.Key, item.Value);
            }

            return site;
        }
        public Dictionary<string, string> GetListAccess()
        {
            var access = new Dictionary<string, string>();

            // ADM sees every access code, and every other role gets a fixed subset chosen by its
            // session site.
            if (Session["role_id"].ToString() == "ADM")
            {
                foreach (var item in ITConstant.AccessItCode.DcItAccess)
                {
                    access.Add(item.Key, item.Value);
                }
            }
            else
            {
                // JKT users get eleven codes: the six given to every other site plus KHO, KSO,
                // SHO, THT and DIR. Each indexer lookup throws if its code is absent from
                // DcItAccess.
                if (Session["site"].ToString() == "JKT") {
                    access.Add("KHO", ITConstant.AccessItCode.DcItAccess["KHO"]);
                    access.Add("KSO", ITConstant.AccessItCode.DcItAccess["KSO"]);
                    access.Add("SHO", ITConstant.AccessItCode.DcItAccess["SHO"]);

                    access.Add("PMS", ITConstant.AccessItCode.DcItAccess["PMS"]);
                    access.Add("KST", ITConstant.AccessItCode.DcItAccess["KST"]);
                    access.Add("KSS", ITConstant.AccessItCode.DcItAccess["KSS"]);
                    access.Add("SSS", ITConstant.AccessItCode.DcItAccess["SSS"]);
                    access.Add("SHR", ITConstant.AccessItCode.DcItAccess["SHR"]);
                    access.Add("SCC", ITConstant.AccessItCode.DcItAccess["SCC"]);
                    access.Add("THT", ITConstant.AccessItCode.DcItAccess["THT"]);

                    access.Add("DIR", ITConstant.AccessItCode.DcItAccess["DIR"]);
                    
                } else
                {
                    access.Add("PMS", ITConstant.AccessItCode.DcItAccess["PMS"]);
                    access.Add("KST", ITConstant.AccessItCode.DcItAccess["KST"]);
                    access.Add("KSS", ITConstant.AccessItCode.DcItAccess["KSS"]);
                    access.Add("SSS", ITConstant.AccessItCode.DcItAccess["SSS"]);
                    access.Add("SHR", ITConstant.AccessItCode.DcItAccess["SHR"]);
                    access.Add("SCC", ITConstant.AccessItCode.DcItAccess["SCC"]);
                }
            }
            return access;
        }
    }
}
