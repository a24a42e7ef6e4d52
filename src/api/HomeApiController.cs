/*
 * Returns JSON data from HomeService for several home-page routes: the getthumbnail route filters
 * by the session's site and dept, two graph routes take a site, year and month, and the population
 * graph takes no filter. Before calling the service, the graph actions fill in any missing
 * parameter from the session or the current date, so the service always gets a site and a non-null
 * year and month. Every action wraps the service result unchanged in a JsonResult.
 */
using BssCoreV2.Extension;
using ItServiceV1.Service.Ams;
using ItServiceV1.ViewModel.Ams;
using System;
using System.Web;
using System.Web.Mvc;

namespace ITSM.Controllers.api
{
    [RoutePrefix("api/home")]
    public class HomeApiController : Controller
    {
        HomeService _svc;

        public HomeApiController()
        {
            _svc = new HomeService();
        }

        public HomeApiController(HomeService svc)
        {
            _svc = svc;
        }

        [HttpPost, Route("getthumbnail")]
        public ActionResult Get()
        {
            // Both session keys must be set; if either is missing, ToString on null throws before
            // the service is called.
            string site = Session["site"].ToString();
            string dept = Session["dept"].ToString();

            var result = _svc.Get(site, dept);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;
            return data;
        }

        [HttpPost, Route("get/graph/status")]
        public ActionResult GetStatus(string site, int? year, int? month)
        {
            // A null or empty site falls back to the session site, so the session must hold "site"
            // whenever a client omits it.
            site = (site != null && site != "") ? site : Session["site"].ToString();

            // In C#, a null year makes year < 0 false, so the explicit null check is what catches
            // it. Only null and negative values are replaced: year null and month -1 become the
            // current year and month, while month 0 or 13 passes through unchanged.
            year = (year < 0 || year == null) ? DateTime.Now.Year : year;
            month = (month < 0 || month == null) ? DateTime.Now.Month : month;

            var result = _svc.GetGraphStatus(site, year, month);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;
            return data;
        }

        [HttpPost, Route("get/graph/allpopulation")]
        public ActionResult GetPopulationAll()
        {
            var result = _svc.GetPopulationAll();
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;
            return data;
        }

        [HttpPost, Route("get/graph/totalreq")]
        public ActionResult GetTotalRequest(string site, int? year, int? month)
        {
            // This is the same fallback as in GetStatus, so both graphs default to the same site
            // and period.
            site = (site != null && site != "") ? site : Session["site"].ToString();

            year = (year < 0 || year == null) ? DateTime.Now.Year : year;
            month = (month < 0 || month == null) ? DateTime.Now.Month : month;

            var result = _svc.GetTotalRequest(site, year, month);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;
            return data;
        }
    }
}
