/*
 * Serves the request pages under the "pengajuan" route prefix: the list, detail, validation and
 * approval pages. Each action first checks the session for a "nik" entry. It then looks up the
 * sub-menu codes allowed for the session's role_id in ITConstant.AmsMenuCode.DcAccessSubMenu. The
 * view is shown only when the action's code is in that list; otherwise an alert goes into TempData
 * and the user is redirected. The validation page also gets month and year choices from GetMonth
 * and GetYear.
 */
using BssCoreV2;
using BssCoreV2.Constant;
using BssCoreV2.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ITSM.Controllers
{
    [RoutePrefix("pengajuan")]
    public class RequestController : Controller
    {
        [Route("")]
        public ActionResult Index()
        {
            ViewBag.Page = "Pengajuan";

            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                // TempData keeps the alert across this redirect so the next page can show it.
                return RedirectToAction("", "login");
            }

            //Get Authorize
            List<string> listAccess = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];

            // The match is exact and case-sensitive, and AmsReq opens the list page.
            if (listAccess.Any(x => x == "AmsReq"))
            {
                return View();
            }
            else
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
                return RedirectToAction("", "");
            }
        }

        [Route("detail")]
        public ActionResult Detail(string reqId)
        {
            // reqId is bound from the request by name and reaches the view as given, null
            // included.
            ViewBag.Id = reqId;
            ViewBag.Page = "Detail Pengajuan";

            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }

            //Get Authorize
            List<string> listAccess = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];

            if (listAccess.Any(x => x == "AmsRdt"))
            {
                return View();
            }
            else
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
                return RedirectToAction("", "");
            }
        }

        [Route("validasi")]
        public ActionResult Validation(string reqId)
        {
            ViewBag.IdReq = reqId;
            ViewBag.Page = "Validasi Pengajuan";

            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }

            //Get Authorize
            List<string> listAccess = ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()];

            // Same gate as Detail but keyed on AmsRva, with the id under ViewBag.IdReq.
            if (listAccess.Any(x => x == "AmsRva"))
            {
                // Period choices are filled only for permitted users, since the redirect path
                // never renders the view.
                ViewBag.MonthPeriod = GetMonth();
                ViewBag.YearPeriod = GetYear();

                return View();
            }
            else
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
                return RedirectToAction("", "");
            }
        }

        [Route("approval")]
        public ActionResult Approval()
        {
            // Users without a login are sent to home rather than to login; approving takes the
            // validation code AmsRva, as the validation page does.
            if (Session["nik"] == null)
            {
                return RedirectToAction("", "home");
            }

            ViewBag.Page = "Approval Pengajuan";
            // The indexer throws KeyNotFoundException when the role has no entry in the map.
            if (ITConstant.AmsMenuCode.DcAccessSubMenu[Session["role_id"].ToString()].Any(x => x == "AmsRva"))
            {
                return View();
            }

            TempData["TempAlert"] = string.Format(AppMessage.CORE_ACCESS_INVALID, ViewBag.Page);
            return RedirectToAction("", "");
        }

        /// <summary>
        /// Copies DcMonth entry by entry into a new dictionary, so callers can change the result
        /// without touching the shared constant; Add cannot meet a duplicate here because the
        /// source keys are already unique.
        /// </summary>
        public Dictionary<string, string> GetMonth()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            foreach (var item in AppConstant.MonthCode.DcMonth)
            {
                dictionary.Add(item.Key, item.Value);
            }

            return dictionary;
        }

        public List<int> GetYear()
        {
            // The count is the current year minus 2000 plus 1, so the range ends at the current
            // year; if Now.Year were 2005, the count is 6 and the list runs 2000 through 2005.
            List<int> years = Enumerable.Range(2000, System.DateTime.Now.Year - 2000 + 1).ToList();

            return years;
        }
    }
}
