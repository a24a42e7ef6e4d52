/*
 * Exposes JSON endpoints under api/standard that pass requests straight to a standardization
 * service for lookup, insert, update and delete, plus one endpoint returning departments from an
 * HR department service. Each action makes one service call and wraps its return value, unchanged,
 * in a JsonResult whose MaxJsonLength is raised to int.MaxValue so large result sets still
 * serialize. The two service fields are the only state, and actions do not depend on each other or
 * on call order.
 */
using BssCoreV2.Extension;
using HrServiceV1.ViewModel.Erp;
using ItServiceV1.Service.Ams;
using ItServiceV1.ViewModel.Ams;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace ITSM.Controllers.api
{
    [RoutePrefix("api/standard")]
    public class StandardizationApiController : Controller
    {
        ItServiceV1.Service.Ams.StandardizationService _svc;
        HrServiceV1.Service.Erp.DeptService _hrSvc;
        /// <summary>
        /// Parameterless constructor builds its own service instances, used when MVC creates the
        /// controller without injection.
        /// </summary>
        public StandardizationApiController()
        {
            _svc = new ItServiceV1.Service.Ams.StandardizationService();
            _hrSvc = new HrServiceV1.Service.Erp.DeptService();
        }

        /// <summary>
        /// Lets callers supply both services, for example substitutes in tests; the arguments are
        /// stored as given.
        /// </summary>
        public StandardizationApiController(ItServiceV1.Service.Ams.StandardizationService svc, HrServiceV1.Service.Erp.DeptService hrSvc)
        {
            _svc = svc;
            _hrSvc = hrSvc;
        }


        [HttpPost]
        [Route("get")]
        public ActionResult Get(string dept, string id)
        {
            // Both dept and id are bound from the request and forwarded unchecked; filtering by
            // them is left to the service.
            var result = _svc.Get(dept, id);
            var json = new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
            return json;
        }

        [HttpPost]
        [Route("get/dept")]
        public ActionResult GetDept()
        {
            // Takes no input and returns the full department list from the HR service.
            var result = _hrSvc.Get();
            var json = new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
            return json;
        }

        [HttpPost]
        [Route("insert")]
        public ActionResult Insert(StandardizationViewModel model)
        {
            // The site is overwritten with a fixed value, so any site sent by the client is
            // discarded before the insert.
            model.standard_site = "JKT";
            var result = _svc.Insert(model);
            var json = new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
            return json;
        }

        [HttpPost]
        [Route("update")]
        public ActionResult Update(StandardizationViewModel model)
        {
            // Unlike Insert, the site field is passed through as the client sent it.
            var result = _svc.Update(model);
            var json = new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
            return json;
        }

        [HttpPost]
        [Route("delete")]
        public ActionResult Delete(StandardizationViewModel model)
        {
            // The whole bound model is forwarded; which fields identify the row to delete is
            // decided by the service.
            var result = _svc.Delete(model);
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
