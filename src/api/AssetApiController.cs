/*
 * Serves JSON endpoints for asset records, employee lookup and a status chart, and handles
 * creating, updating and deleting assets together with their uploaded photos. Insert and Update
 * take field values from the posted form rather than the bound model. Each saves files named like
 * a unit or serial-number photo into a folder keyed by site, year-month and asset number, then
 * passes the model to AssetService. Delete removes files from that same folder, but only after the
 * service reports success. Every file path is checked by IsWithin before anything is created,
 * written or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net.Mail;
using System.Web.UI;
using HrServiceV1.ViewModel.Erp;
using ItServiceV1.ViewModel.Ams;


using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using BssCoreV2.Constant;
using BssCoreV2.Extension;
using ItServiceV1.Service.Ams;
using HrServiceV1.Service.Erp;

namespace ITSM.Controllers.api
{
    [RoutePrefix("api/aset")]
    public class AssetApiController : Controller
    {
        /// <summary>
        /// Services set by one of the two constructors and used for the rest of the request.
        /// </summary>
        private AssetService _svc;
        private EmployeeService _empSvc;
        private HomeService _homeSvc;
        /// <summary>
        /// The parameterless constructor creates its own service instances.
        /// </summary>
        public AssetApiController()
        {
            _svc = new AssetService();
            _empSvc = new EmployeeService();
            _homeSvc = new HomeService();
         
        }
        /// <summary>
        /// Accepts ready-made service instances instead of creating new ones.
        /// </summary>
        public AssetApiController(AssetService svc, EmployeeService empSvc, HomeService homeSvc)
        {
            _svc = svc;
            _empSvc = empSvc;
            _homeSvc = homeSvc;
        }


        [HttpPost]
        [Route("get")]
        public ActionResult Get(string flag, string id)
        {
            // The session must hold "site", or ToString on a null value throws; the asset query is
            // scoped to that site.
            var site = Session["site"].ToString();
            var result = _svc.Get(site, flag, id);
            // MaxJsonLength is raised to int.MaxValue so large result sets are not rejected by the
            // serializer's default length limit; the other JSON actions do the same.
            return new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue,

            };
        }

        [HttpPost]
        [Route("get/byuser")]
        public ActionResult GetByUser(string nik)
        {
            var site = Session["site"].ToString();
            var result = _svc.GetByUsedBy(nik);
            return new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue,

            };
        }


        [HttpPost]
        [Route("get/emp")]
        public ActionResult GetByNik(string nik)
        {
            // Looks the employee up by nik alone, with no session value involved.
            var result = _empSvc.GetByNik(nik);
            return new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue,
            };
        }

        [HttpPost]
        [Route("get/graph/status")]
        public ActionResult GetStatus(string site, int? year, int? month)
        {
            // A null or empty site falls back to the session's site, so the chart defaults to the
            // user's own site.
            site = site == null || site == "" ? Session["site"].ToString() : site;
            var result = _homeSvc.GetGraphStatus(site, year, month);
            return new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue,

            };
        }

        [HttpPost]
        [Route("insert")]
        public ActionResult Insert(AssetViewModel model)
        {
            string _path = "";
            string _savePath = "";


            // The asset number is generated from the bound model before the form values below
            // overwrite its fields.
            model.asset_num = _svc.GenerateNoAset(model);
            model.asset_no_pp = Request.Form["asset_no_pp"];
            model.asset_no_pb = Request.Form["asset_no_pb"];

            model.asset_name = Request.Form["asset_name"];
            model.asset_status = Request.Form["asset_status"];
            // A missing or empty used_by is stored as null rather than an empty string.
            model.used_by = Request.Form["used_by"] != "" && Request.Form["used_by"] != null ? Request.Form["used_by"] : null;
            model.asset_category = Request.Form["asset_category"];
            model.type_code = Request.Form["type_code"];
            model.asset_site = Request.Form["asset_site"];
            model.asset_location = Request.Form["asset_location"];
            model.asset_model = Request.Form["asset_model"];
            model.asset_merk = Request.Form["asset_merk"];
            model.asset_sn = Request.Form["asset_sn"];
            // An empty price becomes null, and Convert.ToDecimal returns 0 for a null string, so a
            // blank or missing price saves as 0; non-numeric text throws.
            model.asset_price = Convert.ToDecimal(Request.Form["asset_price"] == "" ? null : Request.Form["asset_price"]);

            // The session must hold "nik", which is recorded as the creator.
            model.created_by = Session["nik"].ToString();

            ResultModel<AssetViewModel> result = new ResultModel<AssetViewModel>();

            if (Request.Files.Count > 0)
            {
                // The month is not zero-padded, so month 3 appends "3" and month 12 appends "12"
                // to the year digits.
                var m = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString();
                _path = "~/Content/Doc/Upload/AMS/" + model.asset_site + "/" + m + "/" + model.asset_num;
                var path = Server.MapPath(_path);

                // Site and asset number come from the request, so the resolved folder must stay
                // under the AMS upload root or the request is rejected with 400.
                if (!IsWithin(Server.MapPath("~/Content/Doc/Upload/AMS"), path))
                    return new HttpStatusCodeResult(400);

                // The folder is created even when none of the files end up being saved.
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                for (int i = 0; i < Request.Files.Count; i++)
                {
                    var file = Request.Files[i];
                    if (file != null && file.ContentLength > 0)
                    {
                        // Keeps only the text after the last slash or backslash; when there is
                        // none, LastIndexOfAny gives -1 and the whole name is kept.
                        var fileName = file.FileName.Substring(file.FileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                        // Names that still resolve outside the asset folder are skipped silently.
                        if (!IsWithin(path, Path.Combine(path, fileName)))
                            continue;
                        string[] keyword = { "Unit", "unit", "UNIT" };

                        // Matching is case-sensitive. A name that matches neither list is not
                        // saved, and when several files match, the last one sets the model fields.
                        if (keyword.Any(x => fileName.Contains(x)))
                        {
                            model.asset_photo = fileName;
                            // The stored path drops the leading "~", leaving a site-relative path
                            // such as "/Content/Doc/Upload/AMS/...".
                            model.asset_photo_path = _path.Replace("~", "");
                            _savePath = Path.Combine(path, fileName);
                            file.SaveAs(_savePath);
                        }

                        string[] keyword2 = { "SN", "SerialNumber", "SERIALNUMBER", "Sn" };
                        // This test is separate from the unit test, so a name containing both
                        // "Unit" and "SN" sets both photo fields and is written twice to the same
                        // file.
                        if (keyword2.Any(x => fileName.Contains(x)))
                        {
                            model.sn_photo = fileName;
                            model.sn_path = _path.Replace("~", "");
                            _savePath = Path.Combine(path, model.sn_photo);
                            file.SaveAs(_savePath);
                        }
       
                    }
                }

            }

            result = _svc.Insert(model);

            return new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue,
            };


        }

        [HttpPost]
        [Route("update")]
        public ActionResult Update(AssetViewModel model)
        {
            string _path = "";
            string _savePath = "";


            // Unlike Insert, the asset number is taken from the form, and nothing new is
            // generated.
            model.asset_num = Request.Form["asset_num"];
            model.asset_no_pp = Request.Form["asset_no_pp"];
            model.asset_no_pb = Request.Form["asset_no_pb"];

            model.asset_name = Request.Form["asset_name"];
            model.asset_status = Request.Form["asset_status"];
            model.used_by = Request.Form["used_by"] != "" && Request.Form["used_by"] != null ? Request.Form["used_by"] : null;
            model.asset_category = Request.Form["asset_category"];
            model.type_code = Request.Form["type_code"];
            model.asset_site = Request.Form["asset_site"];
            model.asset_location = Request.Form["asset_location"];
            model.asset_model = Request.Form["asset_model"];
            model.asset_merk = Request.Form["asset_merk"];
            model.asset_sn = Request.Form["asset_sn"];
            model.asset_price = Convert.ToDecimal(Request.Form["asset_price"] == "" ? null : Request.Form["asset_price"]);

            model.created_by = Session["nik"].ToString();

            ResultModel<AssetViewModel> result = new ResultModel<AssetViewModel>();

            if (Request.Files.Count > 0)
            {
                // Photos stay in the asset's creation-month folder, where delete looks for them.
                var created = model.created_at ?? DateTime.Now;
                // When created_at is missing, the current month is used, which can differ from the
                // folder Delete computes.
                var m = created.Year.ToString() + created.Month.ToString();
                _path = "~/Content/Doc/Upload/AMS/" + model.asset_site + "/" + m + "/" + model.asset_num;
                var path = Server.MapPath(_path);

                // Same containment check as Insert, against the same upload root.
                if (!IsWithin(Server.MapPath("~/Content/Doc/Upload/AMS"), path))
                    return new HttpStatusCodeResult(400);

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                for (int i = 0; i < Request.Files.Count; i++)
                {
                    var file = Request.Files[i];
                    if (file != null && file.ContentLength > 0)
                    {
                        var fileName = file.FileName.Substring(file.FileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                        if (!IsWithin(path, Path.Combine(path, fileName)))
                            continue;
                        string[] keyword = { "Unit", "unit", "UNIT" };

                        if (keyword.Any(x => fileName.Contains(x)))
                        {
                            model.asset_photo = fileName;
                            model.asset_photo_path = _path.Replace("~", "");
                            _savePath = Path.Combine(path, fileName);
                            file.SaveAs(_savePath);
                        }

                        string[] keyword2 = { "SN", "SerialNumber", "SERIALNUMBER", "Sn" };
                        if (keyword2.Any(x => fileName.Contains(x)))
                        {
                            model.sn_photo = fileName;
                            model.sn_path = _path.Replace("~", "");
                            _savePath = Path.Combine(path, model.sn_photo);
                            file.SaveAs(_savePath);
                        }


                    }
                }

            }

            // Photo fields are changed only for files that match a keyword; otherwise they keep
            // whatever the bound model carried.
            result = _svc.Update(model);

            return new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue,
            };


        }

        [HttpPost]
        [Route("delete")]
        public ActionResult Delete(AssetViewModel model)
        {
            // The record is deleted first, and files are touched only when the service returns
            // STATUS_OK.
            var result = _svc.Delete(model);

            if (result.StatusCode == (int)AppRespondCode.STATUS_OK)
            {
                // A null created_at becomes year 1, month 1 and yields the folder segment "11", so
                // the folder must match the one used when the photos were saved.
                var m = model.created_at.GetValueOrDefault().Year.ToString() + model.created_at.GetValueOrDefault().Month.ToString();
                var folder = Request.MapPath("~/Content/Doc/Upload/AMS/" + model.asset_site + "/" + m + "/" + model.asset_num);
                // Both file deletions require the asset folder itself to lie under the upload
                // root.
                var inUploadRoot = IsWithin(Request.MapPath("~/Content/Doc/Upload/AMS"), folder);
                // When asset_photo or sn_photo is null, the path points at the folder itself;
                // File.Exists is false for a directory, so nothing is deleted.
                var path = Request.MapPath("~/Content/Doc/Upload/AMS/" + model.asset_site + "/" + m + "/" + model.asset_num + "/" + model.asset_photo);
                var path2 = Request.MapPath("~/Content/Doc/Upload/AMS/" + model.asset_site + "/" + m + "/" + model.asset_num + "/" + model.sn_photo);

                // Each file must also stay inside the asset folder, so names containing ".."
                // cannot reach other assets' files.
                if (inUploadRoot && IsWithin(folder, path) && System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                if (inUploadRoot && IsWithin(folder, path2) && System.IO.File.Exists(path2))
                {
                    System.IO.File.Delete(path2);
                }
            }

            return new JsonResult()
            {
                Data = result,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue,
            };

        }

        /// <summary>
        /// Both paths are normalized with GetFullPath, which resolves ".." segments. The base gets
        /// exactly one trailing separator, so a sibling such as "AMS2" does not count as inside
        /// "AMS". For example, base "C:\x\AMS" and candidate "C:\x\AMS\..\y" resolve to "C:\x\AMS\"
        /// and "C:\x\y", which returns false.
        /// </summary>
        private static bool IsWithin(string baseDir, string candidate)
        {
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case, matching how Windows paths are usually treated.
            return Path.GetFullPath(candidate).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
