#region Header
// ----------------------------------------------------------------------------------
//	Description : BreakdownLetterController provides MVC controller for 
//                handling all logic In Breakdown Letter Menu.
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
    /// Index answers the bare ba/kerusakan path, since its own route is empty.
    /// </summary>
    [RoutePrefix("ba/kerusakan")]
    public class BreakdownLetterController : Controller
    {
        // GET: BreakdownLetter
        #region Action IndexPage
        [Route("")]
        public ActionResult Index()
        {
            // Assigned first because the access-denied message is formatted with this page title.
            ViewBag.Page = "B.A Kerusakan";
            // Without a nik value in session the user is sent to the login controller with an
            // alert instead of the view.
            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = String.Format(BssCoreV2.Localization.AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }
            else
            {
                // Session role_id, converted to a string, is the key into the table of sub-menu
                // codes granted to each role.
                var listSubMenu = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];
                // The breakdown letter page opens when the role's list contains the AmsBdo code.
                if (listSubMenu.Any(x => x == "AmsBdo"))
                {
                    return View();
                }
                else
                {
                    TempData["TempAlert"] = String.Format(BssCoreV2.Localization.AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
                    return RedirectToAction("", "");
                }
            }
        }
        #endregion
    }
    #endregion
}
