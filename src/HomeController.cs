/*
 * Serves the dashboard at the site root and decides who may see it. A session without "nik" is
 * sent back to login with an alert, and a role whose access list lacks "AmsDbo" is sent to
 * "pengajuan". Only users holding that menu get the view, which the helper methods fill through
 * ViewBag with site, status, year and month lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using BssCoreV2.Constant;
using BssCoreV2.Localization;
using System.Net.NetworkInformation;

namespace ITSM.Controllers
{
    [RoutePrefix("")]
    public class HomeController : Controller
    {
        [Route("")]
        public ActionResult Index()
        {
            ViewBag.Page = ITConstant.AmsMenuCode.DcMenu["AmsDbo"];

            // "nik" marks a logged-in session; TempData keeps the alert across the redirect, where
            // ViewBag would be lost.
            if (Session["nik"] == null)
            {
                TempData["TempAlert"] = string.Format(AppMessage.CORE_LOGIN_FAIL, "Silahkan login Kembali");
                return RedirectToAction("", "login");
            }
            else
            {
                // Relies on "role_id" being set whenever "nik" is; a null value would make
                // ToString throw here.
                List<string> vMenu = ITConstant.AmsMenuCode.DcAccessMenu[Session["role_id"].ToString()];
                bool menu = vMenu.Any(x => x == "AmsDbo");

                if (menu == true)
                {
                    ViewBag.Site = GetSite();
                    ViewBag.Status = GetStatus();
                    ViewBag.Year = GetYear();
                    ViewBag.Month = GetMonth();

                    return View();
            }
                else
                {
                    return RedirectToAction("", "pengajuan");
                }
            }
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }

        public Dictionary<string, string> GetSite()
        {
            Dictionary<string, string> vDtl = new Dictionary<string, string>();

            // Copies each pair into a new dictionary, so changes to the returned one do not reach
            // the constant; Add throws if the source yields a repeated key.
            foreach (KeyValuePair<string, string> lDtl in AppConstant.SiteCode.DcSite)
            {
                vDtl.Add(lDtl.Key, lDtl.Value);
            }

            return vDtl;
        }

        public string[] GetStatus()
        {
            List<string> vStat = new List<string>();

            // Keeps only the values, in the source's enumeration order; keys are dropped.
            foreach (KeyValuePair<string, string> lStat in ITConstant.AssetStatusCode.DcItStatus)
            {
                vStat.Add(lStat.Value);
            }

            return vStat.ToArray();
        }

        public Dictionary<string, string> GetMonth()
        {
            Dictionary<string, string> vDtl = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> lDtl in AppConstant.MonthCode.DcMonth)
            {
                vDtl.Add(lDtl.Key, lDtl.Value);
            }

            return vDtl;
        }

        public List<int> GetYear()
        {
            // Count is the current year minus 1999, so the list runs upward from 2000 to the
            // current year inclusive.
            List<int> vDtl = Enumerable.Range(2000, DateTime.Now.Year - 2000 + 1).ToList();

            return vDtl;
        }
    }
}
