#region Header
// ----------------------------------------------------------------------------------
//	Description : HandoutLetterController provides MVC controller for 
//                handling all logic In Handout Letter Menu.
// ----------------------------------------------------------------------------------
#endregion

#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.SessionState;
using BssCoreV2.Localization;
using BssCoreV2.Constant;
#endregion

namespace ITSM.Controllers
{
    #region Region Controller
    /// <summary>
    /// Index answers the bare ba/serahterima path.
    /// </summary>
    [RoutePrefix("ba/serahterima")]
    public class HandoutLetterController : Controller
    {
        // GET: HandoutLetter
        #region Action IndexPage
        [Route("")]
        public ActionResult Index()
        {
            ViewBag.Page = "B.A Serah Terima";
            // Same guard as the other menu pages: no nik in session means a login redirect, with
            // an alert kept in TempData.
            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = String.Format(BssCoreV2.Localization.AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }
            else
            {
                var listSubMenu = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];
                // Only roles whose sub-menu list holds AmsHdo get the view, and the site list is
                // built just for them.
                if (listSubMenu.Any(x => x == "AmsHdo"))
                {
                    // The view receives the site codes as a dictionary through ViewBag.Site.
                    ViewBag.Site = GetListSite();
                    return View();
                }
                else 
                {
                    TempData["TempAlert"] = String.Format(BssCoreV2.Localization.AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
                    return RedirectToAction("", "");
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary from each key/value pair of the site table on every call, so the
        /// view gets a separate instance rather than the shared constant; Add throws if the source
        /// yields the same key twice.
        /// </summary>
        public Dictionary<string, string> GetListSite()
        {
            var list = new Dictionary<string, string>();
            foreach (var site in AppConstant.SiteCode.DcSite)
            {
                list.Add(site.Key, site.Value);
            }
            return list;
        }
        #endregion
    }
    #endregion
}
