/*
 * Exposes POST endpoints under the route prefix that read, insert, update and delete asset records
 * by passing each bound view model to AssetMerkService and returning its ResultModel as JSON.
 * Every action uses the one service instance, which the parameterless constructor creates or the
 * caller passes in. Insert and Update first stamp the model with the session value stored under
 * "nik"; Get and Delete read no session state.
 */
using BssCoreV2.Extension;
using ItServiceV1.Service.Ams;
using ItServiceV1.ViewModel.Ams;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ITSM.Controllers.api
{
    [RoutePrefix("api/merkaset")]
    public class AssetMerkApiController : Controller
    {
        AssetMerkService _svc;

        public AssetMerkApiController()
        {
            _svc = new AssetMerkService();
        }

        public AssetMerkApiController(AssetMerkService svc)
        {
            _svc = svc;
        }

        [HttpPost, Route("get")]
        public ActionResult Get()
        {
            ResultModel<List<AssetMerkViewModel>> result = _svc.Get();
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            // Setting MaxJsonLength to int.MaxValue lifts the serializer's default size limit, so
            // a long list still serializes instead of throwing.
            data.MaxJsonLength = int.MaxValue;
            return data;
        }

        [HttpPost, Route("insert")]
        public ActionResult Insert(AssetMerkViewModel model)
        {
            // The session must hold a value under "nik" before this call; if it is missing,
            // ToString on null throws before the service is reached.
            model.created_by = Session["nik"].ToString();

            ResultModel<AssetMerkViewModel> result = _svc.Insert(model);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;

            return data;
        }

        [HttpPost, Route("update")]
        public ActionResult Update(AssetMerkViewModel model)
        {
            model.updated_by = Session["nik"].ToString();

            ResultModel<AssetMerkViewModel> result = _svc.Update(model);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;

            return data;
        }

        [HttpPost, Route("delete")]
        public ActionResult Delete(AssetMerkViewModel model)
        {
            ResultModel<AssetMerkViewModel> result = _svc.Delete(model);
            var data = new JsonResult();
            data.Data = result;
            data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            data.MaxJsonLength = int.MaxValue;

            return data;
        }
    }
}
