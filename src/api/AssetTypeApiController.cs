/*
 * Provides get, insert, update and delete JSON endpoints for asset types, with each action handing
 * the bound AssetTypeViewModel, or nothing for Get, to AssetTypeService and wrapping the returned
 * ResultModel in a JsonResult. Unlike AssetMerkApiController, no action here reads the session, so
 * the model reaches the service exactly as it was bound from the request.
 */
using BssCoreV2.Extension;
using ItServiceV1.Service.Ams;
using ItServiceV1.ViewModel.Ams;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ITSM.Controllers.api
{
    [RoutePrefix("api/tipeaset")]
    public class AssetTypeApiController : Controller
    {
        AssetTypeService _svc;

        public AssetTypeApiController()
        {
            _svc = new AssetTypeService();
        }

        /// <summary>
        /// Uses the given service instead of creating one; the argument is not checked, so a null
        /// service fails only when an action runs.
        /// </summary>
        public AssetTypeApiController(AssetTypeService svc)
        {
            _svc = svc;
        }

        [HttpPost, Route("get")]
        public ActionResult Get()
        {
            ResultModel<List<AssetTypeViewModel>> result = _svc.Get();
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            // Without this setting, a list larger than the serializer's default limit would throw
            // during serialization.
            data.MaxJsonLength = int.MaxValue;
            return data;
        }

        [HttpPost, Route("insert")]
        public ActionResult Insert(AssetTypeViewModel model)
        {
            ResultModel<AssetTypeViewModel> result = _svc.Insert(model);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;

            return data;
        }

        [HttpPost, Route("update")]
        public ActionResult Update(AssetTypeViewModel model)
        {
            ResultModel<AssetTypeViewModel> result = _svc.Update(model);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;

            return data;
        }

        [HttpPost, Route("delete")]
        public ActionResult Delete(AssetTypeViewModel model)
        {
            ResultModel<AssetTypeViewModel> result = _svc.Delete(model);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;

            return data;
        }
    }
}
