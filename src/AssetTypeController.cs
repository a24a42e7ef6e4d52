#region Header
// ----------------------------------------------------------------------------------
//	Description : AssetTypeController provides MVC controller for 
//                handling all logic In Asset Type Menu.
// ----------------------------------------------------------------------------------
#endregion

#region Using Directives
using System;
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
    /// All routes here sit under the tipeaset prefix; the empty route on Index serves the prefix
    /// itself.
    /// </summary>
    [RoutePrefix("tipeaset")]
    public class AssetTypeController : Controller
    {
        // GET: AssetType
        #region Action IndexPage
        [Route("")]
        public ActionResult Index()
        {
            // Set before the checks so the access-denied alert below can name the page.
            ViewBag.Page = "Tipe Aset";
            // A missing nik session entry counts as not logged in, and the role lookup below is
            // never reached in that case.
            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = String.Format(BssCoreV2.Localization.AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }
            else
            {
                // The role id stored in session selects the list of sub-menu codes that role may
                // open.
                var listSubMenu = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];
                if (listSubMenu.Any(x => x == "AmsTyp"))
                {
                    return View();
                }
                else
                {
                    // TempData keeps the alert through the redirect so the next request can show
                    // it.
                    TempData["TempAlert"] = String.Format(BssCoreV2.Localization.AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
                    return RedirectToAction("", "");
                }
            }
        }
        #endregion
    }
    #endregion
}
