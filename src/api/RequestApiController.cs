/*
 * Serves JSON endpoints under api/request that list, read, insert, update and delete asset
 * requests and produce a printable request form. Each action reads the caller's role_id, nik, site
 * and dept from Session, passes them with the posted models to RequestService, and uses
 * EmployeeService for employee lookups. Insert saves uploaded PDF attachments under
 * ~/Content/Doc/ITSM/{dept}/{req_number}. Update writes a base64 signature image into that same
 * folder. GenerateFormRequest lays out an A4 form with iText, appends the SO, jobdesc and optional
 * budget PDFs recorded for the request, and writes the merged file back into that folder. Every
 * path built from request data is resolved through EnsureWithin before a folder or file is created
 * there. GenerateFormRequest opens the SO and jobdesc files unconditionally, so those uploads must
 * exist before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;

using BssCoreV2.Constant;
using BssCoreV2.Extension;
using ItServiceV1.Service.Ams;
using ItServiceV1.ViewModel.Ams;
using HrServiceV1.Service.Erp;
using HrServiceV1.ViewModel.Erp;
using BssCoreV2.Localization;
using iText.IO.Image;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Utils;
using iText.Layout;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Layout.Renderer;
using iText.Kernel.Font;
using System.Net.Mime;
using System.Globalization;
using System.Text.RegularExpressions;


namespace ITSM.Controllers.api
{
    /// <summary>
    /// Every action is reached as api/request/{route} by POST. Every action answers with a
    /// JsonResult that allows GET and lifts MaxJsonLength to int.MaxValue, so large lists are not
    /// cut off by the serializer's default limit.
    /// </summary>
    [RoutePrefix("api/request")]
    public class RequestApiController : Controller
    {
        /// <summary>
        /// Holds the request-side service. All reads and writes of request records pass through it,
        /// and Insert also uses it to produce the request number.
        /// </summary>
        private RequestService _svc;
        /// <summary>
        /// Holds the employee service, used to resolve a nik to an employee record for GetEmp and
        /// for the signer names and job titles on the generated form.
        /// </summary>
        private EmployeeService _hrSvc;

        /// <summary>
        /// Compared as an int against req_owning. A value of 1 makes Insert read the previous-asset
        /// fields and makes the form print "Ada". A value of 0 prints "Tidak Ada", and any other
        /// value leaves the cell blank.
        /// </summary>
        private enum OwningEnum
        {
            NoExist = 0,
            Exist = 1
        }

        /// <summary>
        /// Used for two different integer fields. For asset_recommendation, 1 selects the "new"
        /// title and label and 0 the "stock" ones. For prev_asset_condition, 1 prints "Baik" and 0
        /// prints "Rusak". Any other value falls through to a blank or "-".
        /// </summary>
        private enum BaruEnum
        {
            No = 0,
            Ya = 1
        }

        /// <summary>
        /// Maps mp_status to the label in the checklist footer: 0 prints New Hire, 1 prints
        /// Existing and 2 prints Replacement. Any other value leaves the cell empty.
        /// </summary>
        private enum MpEnum
        {
            NewHire = 0,
            Existing = 1,
            Replacement = 2
        }

        /// <summary>
        /// The parameterless constructor builds its own service instances, so the controller works
        /// without a dependency-injection container.
        /// </summary>
        public RequestApiController()
        {
            _svc = new RequestService();
            _hrSvc = new EmployeeService();
        }

        /// <summary>
        /// Lets callers supply the two services, for example prepared instances in tests, instead
        /// of the defaults above.
        /// </summary>
        public RequestApiController(RequestService svc, EmployeeService hrSvc)
        {
            _svc = svc;
            _hrSvc = hrSvc;
        }

        /// <summary>
        /// Resolves both arguments to absolute paths and returns the full form of path only if it
        /// lies under baseFolder. The prefix test ignores case, which matches how Windows compares
        /// paths. Anything outside the folder raises HttpException 400. For example, with base
        /// C:\app\Content\Doc\ITSM and a path ending in ITSM\IT\..\..\..\x, GetFullPath collapses
        /// the dots to C:\app\Content\Doc\x, the prefix test fails and the call throws.
        /// </summary>
        private static string EnsureWithin(string baseFolder, string path)
        {
            // The root is trimmed and then given exactly one trailing separator, so the test is
            // against "...\ITSM\". Without that separator a sibling such as "...\ITSM2\file" would
            // also pass the prefix test.
            var root = System.IO.Path.GetFullPath(baseFolder)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            var fullPath = System.IO.Path.GetFullPath(path);

            // Both strings are already absolute here, so "..", "." and mixed separators in the
            // input have been resolved before the comparison.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new HttpException(400, "Invalid path");

            return fullPath;
        }

        [HttpPost]
        [Route("get")]
        public ActionResult Get()
        {

            // Every value is read with ToString on the Session entry, so all four keys must be
            // present in the session before this action runs.
            string role = Session["role_id"].ToString();
            string nik = Session["nik"].ToString();
            string site = Session["site"].ToString();
            string dept = Session["dept"].ToString();

            // The service receives the caller's site, role, nik and department, and the list
            // returned is whatever those values allow this caller to see.
            ResultModel<List<RequestViewModel>> result = _svc.Get(site, role, nik, dept);

            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }

        [HttpPost]
        [Route("get/byid")]
        public ActionResult GetById(string Id)
        {

            string role = Session["role_id"].ToString();
            string nik = Session["nik"].ToString();
            string site = Session["site"].ToString();
            string dept = Session["dept"].ToString();

            // Works like Get but narrows the result to one request Id. It still returns a list
            // wrapped in ResultModel, so the client reads the first element.
            ResultModel<List<RequestViewModel>> result = _svc.GetById(site, role, nik, dept, Id);

            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }


        [HttpPost]
        [Route("get/emp")]
        public ActionResult GetEmp(string nik)
        {
            // Only site and department come from the session. The nik to look up comes from the
            // post.
            string site = Session["site"].ToString();
            string dept = Session["dept"].ToString();

            // Looks up the posted nik only within the caller's own department and site, which
            // limits the lookup to colleagues in that scope.
            ResultModel<EmployeeViewModel> result = _hrSvc.GetNikByDeptSite(nik, dept, site);

            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }


        [HttpPost]
        [Route("insert")]
        public ActionResult Insert(RequestViewModel model, RequestDetailViewModel detail)
        {
            string path = "";
            string newPath = "";
            ResultModel<RequestViewModel> result = new ResultModel<RequestViewModel>();

            // The model arrives through binding, but the key fields are then overwritten from
            // Request.Form and Session. This makes the stored values come from those sources
            // rather than from whatever the binder filled in. The request date is always the
            // server's current time.
            model.req_date = DateTime.Now;
            model.req_nik = Request.Form["req_nik"];
            model.req_site = Request.Form["req_site"];
            model.req_dept = Request.Form["req_dept"];
            model.type_code = Request.Form["type_code"];
            model.req_spec = Request.Form["req_spec"];
            // req_acc takes the caller's role id from the session, not a posted value.
            model.req_acc = Session["role_id"].ToString();
            // Convert.ToInt32 turns a missing form value (null) into 0, which is
            // OwningEnum.NoExist. A non-numeric value throws FormatException here, before the try
            // block begins.
            model.req_owning = Convert.ToInt32(Request.Form["req_owning"]);
            model.req_remark = Request.Form["req_remark"];
            model.created_by = Session["nik"].ToString();

            // The previous-asset fields are read only when the requester already owns an asset.
            // The client can send the literal text "undefined" for an empty field, so that text is
            // mapped to an empty asset number and a condition of 0.
            if(model.req_owning == (int)OwningEnum.Exist)
            {
                model.prev_asset = Request.Form["prev_asset"] == "undefined" ? "" : Request.Form["prev_asset"];
                model.prev_asset_condition = Request.Form["prev_asset_condition"] == "undefined" ? 0 : Convert.ToInt32(Request.Form["prev_asset_condition"].ToString());
            }


            // The request number must exist before any file is saved, because it names the folder
            // that holds the attachments.
            model.req_number = _svc.GenerateReqNumber(model);

            try
            {
                // With no uploaded files, the flow goes straight to the insert with no attachment
                // flags set on detail.
                if (Request.Files.Count > 0)
                {
                    // Builds the virtual folder ~/Content/Doc/ITSM/{dept}/{req_number}. Because
                    // dept comes from the form, it is resolved and checked against the ITSM root
                    // before any directory is created.
                    newPath = "~/Content/Doc/ITSM/" + model.req_dept + "/" + model.req_number;
                    string folder = EnsureWithin(Server.MapPath("~/Content/Doc/ITSM"), Server.MapPath(newPath));

                    // Directory.CreateDirectory also creates missing parent folders, such as the
                    // department folder on that department's first request.
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    for (int i = 0; i < Request.Files.Count; i++)
                    {
                        HttpPostedFileBase file = Request.Files[i];

                        // Null entries and zero-length uploads are skipped silently. They neither
                        // set an error status nor mark an attachment.
                        if (file != null && file.ContentLength > 0)
                        {
                            // Some clients send a full Windows path as FileName. The name is cut
                            // after the last backslash. When there is no backslash, LastIndexOf
                            // returns -1 and the +1 keeps the whole name. For example,
                            // "C:\docs\JOBDESC_IT.pdf" becomes "JOBDESC_IT.pdf".
                            string fileName = file.FileName.Substring(file.FileName.LastIndexOf("\\") + 1);

                            // Only the three listed spellings of the extension are accepted, and
                            // EndsWith compares case-sensitively. So "a.pdf" and "a.PDF" pass,
                            // while "a.pDf" goes to the "Format file harus .pdf" branch.
                            if (new string[] { ".pdf", ".PDF", ".Pdf"}.Any(x => fileName.EndsWith(x)))
                            {
                                // The attachment kind is chosen by substrings of the file name,
                                // tested in order: jobdesc first, then SO, then budget. Each test
                                // also requires the name to contain the department code, with case
                                // kept. For example, with dept "IT", "SO_IT.pdf" is stored as the
                                // SO attachment. A name that matches both an SO word and a budget
                                // word is taken as SO, because SO is tested first.
                                if (new string[] { "JOBDESC", "Jobdesc", "jobdesc" }.Any(x => fileName.Contains(x)) && fileName.Contains(model.req_dept))
                                {
                                    // The stored path is the virtual folder with the leading "~"
                                    // removed. GenerateFormRequest later passes path plus "/" plus
                                    // file name to MapPath to find the file again.
                                    detail.jobdesc_file = fileName;
                                    detail.jobdesc_path = newPath.Replace("~", "");
                                    detail.is_upload_jobdesc = 1;

                                    // The file name is checked again because it comes from the
                                    // client and could still contain "/" or "..". If it resolves
                                    // outside the request folder, EnsureWithin throws and the
                                    // catch below turns that into a bad-request result.
                                    path = EnsureWithin(folder, System.IO.Path.Combine(folder, fileName));
                                    file.SaveAs(path);
                                }
                                else if (new string[] { "SO", "StrukturOrganisasi", "So", "so" }.Any(x => fileName.Contains(x)) && fileName.Contains(model.req_dept))
                                {
                                    detail.so_file = fileName;
                                    detail.so_path = newPath.Replace("~", "");
                                    detail.is_upload_so = 1;

                                    path = EnsureWithin(folder, System.IO.Path.Combine(folder, fileName));
                                    file.SaveAs(path);
                                }
                                else if (new string[] { "BUDGET", "Budget", "budget" }.Any(x => fileName.Contains(x)) && fileName.Contains(model.req_dept))
                                {
                                    detail.budget_file = fileName;
                                    detail.budget_path = newPath.Replace("~", "");
                                    detail.is_upload_budget = 1;

                                    path = EnsureWithin(folder, System.IO.Path.Combine(folder, fileName));
                                    file.SaveAs(path);
                                }
                                else
                                {
                                    // An unrecognised name sets the no-content status, but the
                                    // loop continues. Files already saved, and later valid files,
                                    // stay on disk, and the status set here stops the insert
                                    // further down.
                                    result.StatusCode = (int)AppRespondCode.STATUS_NO_CONTENT;
                                    result.StatusMessage = string.Format(AppMessage.CORE_SAVE_FAIL, "File tidak terdeteksi sesuai standard. Cek ekstensi atau penamaan file");
                                }
                                
                            }
                            else
                            {
                                // Any non-PDF upload marks the whole request as failed in the same
                                // way. Because the status is only ever set here and never reset,
                                // one bad file in the batch is enough to stop the insert.
                                result.StatusCode = (int)AppRespondCode.STATUS_NO_CONTENT;
                                result.StatusMessage = string.Format(AppMessage.CORE_SAVE_FAIL, "Format file harus .pdf");
                            }
                        }
                    }
                }

                // The record is inserted only when no uploaded file was rejected. On success the
                // service's ResultModel replaces the local one completely.
                if(result.StatusCode != (int)AppRespondCode.STATUS_NO_CONTENT)
                    result = _svc.Insert(model, detail);
            }
            catch (Exception ex)
            {

                // If the exception is wrapped twice, the innermost one is reported with ToString,
                // which includes its type and stack trace. Otherwise only the outer Message is
                // used. Either way the text is placed in the CORE_SAVE_FAIL message and the status
                // becomes bad request.
                string msg = (ex.InnerException?.InnerException == null) ? ex.Message : ex.InnerException.InnerException.ToString();
                result.StatusMessage = string.Format(AppMessage.CORE_SAVE_FAIL, msg);
                result.StatusCode = (int)AppRespondCode.STATUS_BAD_REQUEST;

            }

            ActionResult jSonResult = new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
            return jSonResult;
        }

        /// <summary>
        /// A table renderer that stamps a fixed image over the table after the table's own content
        /// has been drawn. The image's position is taken from the cell in row 3, column 1 of the
        /// rows this renderer laid out.
        /// </summary>
        private class OverlappingImageTableRenderer : TableRenderer
        {
            /// <summary>
            /// Holds the image data supplied at construction. GetNextRenderer passes it on, so
            /// every page piece of a split table draws the same image.
            /// </summary>
            private ImageData image;

            public OverlappingImageTableRenderer(Table modelElement, ImageData img) : base(modelElement)
            {
                this.image = img;
            }

            public override void DrawChildren(DrawContext drawContext)
            {
                // The cell's box is captured before the children are drawn. The renderer needs at
                // least four laid-out rows, with a renderer at index 1 in the fourth row, or this
                // indexing fails. A spanned position can hold no renderer.
                Rectangle tableBBox = rows[3][1].GetOccupiedAreaBBox();

                base.DrawChildren(drawContext);

                // The image is added after base.DrawChildren so it is painted on top of the cell
                // content. Its left edge is 10 units inside the cell, and it hangs down from the
                // cell's top by its own height.
                drawContext.GetCanvas().AddImageAt(image, tableBBox.GetLeft() + 10, tableBBox.GetTop() - image.GetHeight(), false);
            }

            public override IRenderer GetNextRenderer()
            {
                // iText creates a new renderer through this method when a table is split across
                // pages. Returning the same subclass keeps the overlay on each continuation.
                return new OverlappingImageTableRenderer((Table)modelElement, image);
            }

        }


        /// <summary>
        /// Builds the form PDF for one request and writes it to
        /// ~/Content/Doc/ITSM/{dept}/{req_number}/{req_number}.pdf. The form is one outer
        /// five-column table with nested tables for the requester, IT, checklist and signature
        /// sections, and it is laid out into the destination document first. The SO pages, jobdesc
        /// pages and optional budget pages are then merged after it. The JSON reply carries the
        /// virtual path of the produced file.
        /// </summary>
        [HttpPost]
        [Route("generate/form/request")]
        public ActionResult GenerateFormRequest(RequestViewModel model, RequestDetailViewModel detail)
        {
            string newPath = "~/Content/Doc/ITSM/" + model.req_dept + "/" + model.req_number + "/" + model.req_number;

            var baseLoc = Server.MapPath("~/Content/img/logo-ralrarex-tambang.jpg");
            var blankLoc = Server.MapPath("~/Content/img/checkbox-blank-outline.png");
            var checkLoc = Server.MapPath("~/Content/img/checkbox-outline.png");

            // The SO and jobdesc locations come from model.req_detail, while signatures and
            // signers come from the separately bound detail. Both are needed, because both PDFs
            // are opened unconditionally below.
            var soLoc = Server.MapPath(model.req_detail.so_path + "/" + model.req_detail.so_file);
            var jobdescLoc = Server.MapPath(model.req_detail.jobdesc_path + "/" + model.req_detail.jobdesc_file);
            // Stays empty unless model.req_detail carries a budget path. The budget PDF is opened
            // only in that same case, at the merge step.
            var fileBudgetLoc = string.Empty; 

            // The output path is checked against the ITSM root because dept and number come from
            // the post. The check runs before the PdfWriter creates the file.
            var pdfLoc = EnsureWithin(Server.MapPath("~/Content/Doc/ITSM"), Server.MapPath(newPath));
            var pdfFormat = "{0}.pdf";
            var pdfDestLoc = string.Format(pdfFormat, pdfLoc);

            // Passing false to CultureInfo ignores user-overridden regional settings. The
            // resulting TextInfo gives the same casing everywhere, for example ToTitleCase turns
            // "laptop dell" into "Laptop Dell" for the requested-asset cell.
            var cultureProvider = new CultureInfo("en-US", false);
            var converter = cultureProvider.TextInfo;

            var deptSign = string.Empty;
            var itSign = string.Empty;
            var hrSign = string.Empty;
            var ccSign = string.Empty;
            var itDevSign = string.Empty;
            var itOpsSign = string.Empty;
            var thinkTankSign = String.Empty;
            var directorSign = String.Empty;
            var spaceSignature = String.Empty;
            var result = new ResultModel<string>();

            // A signature path is built only when the corresponding file name is set. Otherwise it
            // stays empty, and the matching cell below prints nothing instead of loading an image.
            if (detail.dept_sign != null)
            {
                deptSign = Server.MapPath(detail.dept_sign_path + "/" + detail.dept_sign);
            }

            if (model.it_sign != null)
            {
                itSign = Server.MapPath(model.it_sign_path + "/" + model.it_sign);
            }

            if (model.hr_sign != null)
            {
                hrSign = Server.MapPath(model.hr_sign_path + "/" + model.hr_sign);
            }

            if (model.cc_sign != null)
            {
                ccSign = Server.MapPath(model.cc_sign_path + "/" + model.cc_sign);
            }

            if (model.req_detail.budget_path != null)
            {
                fileBudgetLoc = Server.MapPath(model.req_detail.budget_path + "/" + model.req_detail.budget_file);
            }

            // The site decides which signature layout is printed: "JKT" gets six signer columns
            // without the PM column, and every other site gets seven columns with PM.
            var site = Session["site"].ToString();

            // One employee lookup runs for each signer nik on the detail. Dept and PM supply the
            // name and jabatan printed under their signatures.
            var Dept = _hrSvc.GetByNik(detail.dept_by);
            var PM = _hrSvc.GetByNik(detail.pm_by);
            var CC = _hrSvc.GetByNik(detail.cc_by);
            var ItDev = _hrSvc.GetByNik(detail.it_dev_by);
            var ItOps = _hrSvc.GetByNik(detail.it_ops_by);
            var TT = _hrSvc.GetByNik(detail.thinktank_by);
            var Dr = _hrSvc.GetByNik(detail.director_by);


            // Both source PDFs are opened for reading before the destination is created. A missing
            // SO or jobdesc file makes PdfReader throw here, before any output is written.
            var pdfDocFile = new PdfDocument(new PdfReader(soLoc));
            PdfDocument pdfDoc = new PdfDocument(new PdfReader(jobdescLoc));
            // Opening the writer creates or overwrites the destination file. A4 becomes the
            // default size for pages that the layout Document adds.
            PdfDocument pdfDocDest = new PdfDocument(new PdfWriter(pdfDestLoc));
            pdfDocDest.SetDefaultPageSize(PageSize.A4);


            // The layout Document writes into the destination PDF, so the form pages come before
            // the pages merged in later.
            Document doc = new Document(pdfDocDest);
            // Times-Roman and Times-Bold are standard PDF fonts, so iText creates them by name
            // without loading a font file.
            PdfFont fontText = PdfFontFactory.CreateFont("Times-Roman");
            PdfFont fontBold = PdfFontFactory.CreateFont("Times-Bold");

            converter = new CultureInfo("en-US", false).TextInfo;

            Image img = new Image(ImageDataFactory.Create(baseLoc));
            Image checkBox = new Image(ImageDataFactory.Create(blankLoc));
            Image checkBoxSelected = new Image(ImageDataFactory.Create(checkLoc));
            Image checkBox1 = new Image(ImageDataFactory.Create(blankLoc));
            Image checkBoxSelected1 = new Image(ImageDataFactory.Create(checkLoc));

            // The outer table has five columns. Header cells and the full-width rows with a
            // colspan of 5 below are arranged to fill these columns.
            var tableBody = new Table(new float[]
            {
                150f,
                150f,
                200f,
                150f,
                200f            
            });

            // Requester section with eight columns: eight title cells make the first row and eight
            // value cells the second.
            var tableFooter = new Table(new float[]
            {
                150f,
                150f,
                150f,
                150f,
                150f,
                150f,
                200f,
                150,
            });

            var tableSignHead = new Table(new float[]
            {
                40f,
                100f,
            });

            var tableSignFooter1 = new Table(new float[]
            {
                40f,
                100f,
            });

            // IT section with six columns: six titles make one row and six values the next.
            var tableSignBodyBottom = new Table(new float[]
            {
                150f,
                150f,
                150f,
                200f,
                200f,
                150f
            });

            var tableSignBodyBottomLeft = new Table(new float[]
            {
                40f,
                100f
            });

            var tableSignBodyBottomRight = new Table(new float[]
            {
                40f,
                100f
            });

            // Checklist section with four columns: its twelve cells form three rows. These are the
            // column titles, the MPP HC row and the BUDGET CC row.
            var tableSignFooter = new Table(new float[]
            {
                200f,
                150f,
                250f,
                150f
            });

            var tableSignFooter1Left = new Table(new float[]
            {
                40f,
                100f
            });

            var tableSignFooter1Right = new Table(new float[]
            {
                40f,
                100f
            });

            // Three headings, proposed, known and approved by, that sit above the signature grid.
            var tableSign = new Table(new float[]
            {
                200f,
                200f,
                200f
            });

            // Signature grid for site "JKT", with six columns. Eighteen cells fill three rows:
            // signature space, names and job titles.
            var tableSign22Col = new Table(new float[]
            {
                500f,
                500f,
                500f,
                500f,
                500f,
                500f
            });

            // Signature grid for every other site, with seven columns because the PM column is
            // included. Twenty-one cells fill three rows: signature space, names and job titles.
            var tableSign22Col1 = new Table(new float[]
            {
                500f,
                500f,
                500f,
                500f,
                500f,
                500f,
                500f
            });

            // The logo is scaled to 45% of its cell's width, and auto-scaling keeps its
            // proportions.
            img.SetWidth(UnitValue.CreatePercentValue(45));
            img.SetAutoScale(true);

            checkBox.SetWidth(UnitValue.CreatePercentValue(75));
            checkBox.SetAutoScale(false);
            checkBoxSelected.SetWidth(UnitValue.CreatePercentValue(75));
            checkBoxSelected.SetAutoScale(false);
            checkBox1.SetWidth(UnitValue.CreatePercentValue(35));
            checkBox1.SetAutoScale(false);
            checkBoxSelected1.SetWidth(UnitValue.CreatePercentValue(35));
            checkBoxSelected1.SetAutoScale(false);

            // The logo spans five rows of the first column. The four-column title cell spanning
            // two rows, plus three rows of four label/value cells, fill exactly the remaining
            // space beside it.
            Cell logoCell = new Cell(5, 0)
                .Add(img);
            logoCell.SetVerticalAlignment(VerticalAlignment.MIDDLE);

            Cell footerCell = new Cell(2, 4);

            // The title wording follows asset_recommendation: 1 is new, 0 is stock, and anything
            // else gives a generic title.
            if (model.asset_recommendation == (int)BaruEnum.Ya)
            {
                footerCell.Add(new Paragraph("FORM PENGAJUAN ASET BARU")).SetTextAlignment(TextAlignment.CENTER);
            }else if(model.asset_recommendation == (int)BaruEnum.No)
            {
                footerCell.Add(new Paragraph("FORM PENGAJUAN ASET STOCK")).SetTextAlignment(TextAlignment.CENTER);
            }
            else
            {
                footerCell.Add(new Paragraph("FORM PENGAJUAN ASET")).SetTextAlignment(TextAlignment.CENTER);
            }
            footerCell.SetFont(fontBold);
            footerCell.SetVerticalAlignment(VerticalAlignment.MIDDLE);

            var noDocTitleFooterCell = new Cell();
            noDocTitleFooterCell.Add(new Paragraph($"No Doc:"));
            noDocTitleFooterCell.SetFont(fontText);
            noDocTitleFooterCell.SetFontSize(11f);
            noDocTitleFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var noDocFooterCell = new Cell();
            if (model.req_number == null)
                noDocFooterCell.Add(new Paragraph($""));
            else
                noDocFooterCell.Add(new Paragraph($"{model.req_number}"));

            noDocFooterCell.SetFont(fontText);
            noDocFooterCell.SetFontSize(11f);
            noDocFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var attachTitleFooterCell = new Cell();
            attachTitleFooterCell.Add(new Paragraph($"Lampiran:"));
            attachTitleFooterCell.SetFont(fontText);
            attachTitleFooterCell.SetFontSize(11f);
            attachTitleFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var attachFooterCell = new Cell();
            // Counts the attachments for the "Lampiran" cell by adding the jobdesc, SO and budget
            // upload flags, where a null flag counts as 0. For example, jobdesc 1, SO 1 and budget
            // null gives 2.
            var lampiran = (detail.is_upload_jobdesc == null ? 0 : model.req_detail.is_upload_jobdesc) +
                (detail.is_upload_so == null ? 0 : detail.is_upload_so) +
                (detail.is_upload_budget == null ? 0 : model.req_detail.is_upload_budget);
            attachFooterCell.Add(new Paragraph($"{lampiran}"));
            attachFooterCell.SetFont(fontText);
            attachFooterCell.SetFontSize(11f);
            attachFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var hrTitleFooterCell = new Cell();
            hrTitleFooterCell.Add(new Paragraph($"Perihal:"));
            hrTitleFooterCell.SetFont(fontText);
            hrTitleFooterCell.SetFontSize(11f);
            hrTitleFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var hrFooterCell = new Cell();
            hrFooterCell.Add(new Paragraph($"Pengajuan Aset"));
            hrFooterCell.SetFont(fontText);
            hrFooterCell.SetFontSize(11f);
            hrFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var siteTitleFooterCell = new Cell();
            siteTitleFooterCell.Add(new Paragraph($"Site:"));
            siteTitleFooterCell.SetFont(fontText);
            siteTitleFooterCell.SetFontSize(11f);
            siteTitleFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var siteFooterCell = new Cell();
            if (model.req_site == null)
                siteFooterCell.Add(new Paragraph($""));
            else
                siteFooterCell.Add(new Paragraph($"{model.req_site}"));

            siteFooterCell.SetFont(fontText);
            siteFooterCell.SetFontSize(11f);
            siteFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var departmentTitleFooterCell = new Cell();
            departmentTitleFooterCell.Add(new Paragraph($"Departemen:"));
            departmentTitleFooterCell.SetFont(fontText);
            departmentTitleFooterCell.SetFontSize(11f);
            departmentTitleFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var deptFooterCell = new Cell();
            if (model.req_dept == null)
                deptFooterCell.Add(new Paragraph($""));
            else
                deptFooterCell.Add(new Paragraph($"{model.req_dept}"));

            deptFooterCell.SetFont(fontText);
            deptFooterCell.SetFontSize(11f);
            deptFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var dateTitleFooterCell = new Cell();
            dateTitleFooterCell.Add(new Paragraph($"Tanggal:"));
            dateTitleFooterCell.SetFont(fontText);
            dateTitleFooterCell.SetFontSize(11f);
            dateTitleFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            var dateFooterCell = new Cell();
            if (model.req_date == null)
            {
                dateFooterCell.Add(new Paragraph($""));
            }
            else
            {
                // The date prints as day-{month code}-year. The month is looked up in DcMonth by
                // its number as text without a leading zero. For example, for March the key is
                // "3". A key missing from DcMonth throws KeyNotFoundException.
                var day = model.req_date.Day.ToString();
                var month = model.req_date.Month.ToString();
                var year = model.req_date.Year.ToString();

                var fixMonth = BssCoreV2.Constant.AppConstant.MonthCode.DcMonth[month];
                var fixDate = $"{day}-{fixMonth}-{year}";

                dateFooterCell.Add(new Paragraph($"{fixDate}"));
            }


            dateFooterCell.SetFont(fontText);
            dateFooterCell.SetFontSize(11f);
            dateFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            // The remark row spans all five columns, has no border, and indents its first line by
            // 30 units.
            var remarkFooterCell = new Cell(1, 5)
                .Add(new Paragraph($"{model.req_remark}").SetFirstLineIndent(30f))
                .SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            remarkFooterCell.SetFont(fontText);
            remarkFooterCell.SetFontSize(12f);
            remarkFooterCell.SetHorizontalAlignment(HorizontalAlignment.LEFT);

            // These borderless full-width cells only wrap the nested section tables, which are
            // added to them further down.
            var tableSpace1 = new Cell(1, 5);
            tableSpace1.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var tableSpace2 = new Cell(1, 5);
            tableSpace2.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var tableSpace3 = new Cell(1, 5);
            tableSpace3.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            // The notes block is a series of borderless full-width cells, one per line of fixed
            // text. The last one ends with two line breaks to leave space before the signature
            // headings.
            var notation1 = new Cell(0, 5).Add(new Paragraph("Noted : "));
            notation1.SetFont(fontText);
            notation1.SetFontSize(11f);
            notation1.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var notation2 = new Cell(0, 5).Add(new Paragraph("-\tMelampirkan Struktur Departemen terkait (Yang sudah tervalidasi)."));
            notation2.SetFont(fontText);
            notation2.SetFontSize(11f);
            notation2.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var notation3 = new Cell(0, 5).Add(new Paragraph("-\tMelampirkan KPI/Jobdesk (Berupa screenshoot dashboard atau bukti lainya)."));
            notation3.SetFont(fontText);
            notation3.SetFontSize(11f);
            notation3.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var notation4 = new Cell(0, 5).Add(new Paragraph("-\tJika diluar budget, maka wajib melampirkan Berita Acara Cost Diluar Budget dengan persetujuan Kadept masing-masing."));
            notation4.SetFont(fontText);
            notation4.SetFontSize(11f);
            notation4.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var notation5 = new Cell(0, 5).Add(new Paragraph("-\tJika sudah memiliki aset wajib melampirkan kondisi aset sebelumnya."));
            notation5.SetFont(fontText);
            notation5.SetFontSize(11f);
            notation5.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var notation6 = new Cell(0, 5).Add(new Paragraph("-\tJika terjadi kerusakan pada aset maka wajib mengisi BA kerusakan barang dan bukti kerusakanya.\n\n"));
            notation6.SetFont(fontText);
            notation6.SetFontSize(11f);
            notation6.SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            //header body
            var tableSignAttachment1 = new Cell(0, 5);
            tableSignAttachment1.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var tableSignAttachment2 = new Cell(0, 5);
            tableSignAttachment2.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var tableSignAttachment3 = new Cell(0, 5);
            tableSignAttachment3.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var namaTitle = new Cell().Add(new Paragraph($"Nama (Wajib)"));
            namaTitle.SetFont(fontText);
            namaTitle.SetFontSize(11f);
            namaTitle.SetTextAlignment(TextAlignment.CENTER);

            var nikTitle = new Cell().Add(new Paragraph($"Nik)"));
            nikTitle.SetFont(fontText);
            nikTitle.SetFontSize(11f);
            nikTitle.SetTextAlignment(TextAlignment.CENTER);

            var positionTitle = new Cell().Add(new Paragraph($"Jabatan (Wajib)"));
            positionTitle.SetFont(fontText);
            positionTitle.SetFontSize(11f);
            positionTitle.SetTextAlignment(TextAlignment.CENTER);

            var askedAssetTitle = new Cell().Add(new Paragraph($"Aset Yang Diajukan"));
            askedAssetTitle.SetFont(fontText);
            askedAssetTitle.SetFontSize(11f);
            askedAssetTitle.SetTextAlignment(TextAlignment.CENTER);

            var assetOwnershipTitle = new Cell().Add(new Paragraph($"Kepemilikan Aset"));
            assetOwnershipTitle.SetFont(fontText);
            assetOwnershipTitle.SetFontSize(11f);
            assetOwnershipTitle.SetTextAlignment(TextAlignment.CENTER);

            var noExistingAssetTitle = new Cell().Add(new Paragraph($"No Aset (Existing)"));
            noExistingAssetTitle.SetFont(fontText);
            noExistingAssetTitle.SetFontSize(11f);
            noExistingAssetTitle.SetTextAlignment(TextAlignment.CENTER);

            var specExistingAssetTitle = new Cell().Add(new Paragraph($"Spesifikasi Aset (Existing)"));
            specExistingAssetTitle.SetFont(fontText);
            specExistingAssetTitle.SetFontSize(11f);
            specExistingAssetTitle.SetTextAlignment(TextAlignment.CENTER);

            var conditionExistingAssetTitle = new Cell().Add(new Paragraph($"Kondisi Aset (Existing)"));
            conditionExistingAssetTitle.SetFont(fontText);
            conditionExistingAssetTitle.SetFontSize(11f);
            conditionExistingAssetTitle.SetTextAlignment(TextAlignment.CENTER);

            var nameCell = new Cell().Add(new Paragraph($"{model.req_name}"));
            nameCell.SetFont(fontText);
            nameCell.SetFontSize(11f);
            nameCell.SetTextAlignment(TextAlignment.CENTER);

            var nikCell = new Cell().Add(new Paragraph($"{model.req_nik}"));
            nikCell.SetFont(fontText);
            nikCell.SetFontSize(11f);
            nikCell.SetTextAlignment(TextAlignment.CENTER);

            var positionCell = new Cell().Add(new Paragraph($"{model.req_lvl_desc}"));
            positionCell.SetFont(fontText);
            positionCell.SetFontSize(11f);
            positionCell.SetTextAlignment(TextAlignment.CENTER);

            // ToTitleCase is applied to the asset type name, so type_name must not be null.
            // TextInfo.ToTitleCase throws ArgumentNullException on null.
            var askedAssetCell = new Cell().Add(new Paragraph($"{converter.ToTitleCase(model.type_name)}"));
            askedAssetCell.SetFont(fontText);
            askedAssetCell.SetFontSize(11f);
            askedAssetCell.SetTextAlignment(TextAlignment.CENTER);

            var assetOwnershipCell = new Cell();
            // The ownership text follows OwningEnum: 1 prints "Ada", 0 prints "Tidak Ada", and any
            // other value prints blank.
            if (model.req_owning == (int)OwningEnum.Exist)
                assetOwnershipCell.Add(new Paragraph($"Ada"));
            else if(model.req_owning == (int)OwningEnum.NoExist)
                assetOwnershipCell.Add(new Paragraph($"Tidak Ada"));
            else
                assetOwnershipCell.Add(new Paragraph($""));

            assetOwnershipCell.SetFont(fontText);
            assetOwnershipCell.SetFontSize(11f);
            assetOwnershipCell.SetTextAlignment(TextAlignment.CENTER);

            var noExistingAssetCell = new Cell();
            // A null or empty previous asset number prints as "-". Insert stores an empty string
            // here when the client sent "undefined".
            if (model.prev_asset == null || model.prev_asset == "")
                noExistingAssetCell.Add(new Paragraph($"-"));
            else
                noExistingAssetCell.Add(new Paragraph($"{model.prev_asset}"));

            noExistingAssetCell.SetFont(fontText);
            noExistingAssetCell.SetFontSize(11f);
            noExistingAssetCell.SetTextAlignment(TextAlignment.CENTER);

            var specExistingAssetCell = new Cell();
            if (model.prev_asset_spec == null || model.prev_asset_spec == "")
                specExistingAssetCell.Add(new Paragraph($"-"));
            else
                specExistingAssetCell.Add(new Paragraph($"{model.prev_asset_spec}"));

            specExistingAssetCell.SetFont(fontText);
            specExistingAssetCell.SetFontSize(11f);
            specExistingAssetCell.SetTextAlignment(TextAlignment.CENTER);

            var conditionExistingAssetCell = new Cell();
            // Previous-asset condition reuses BaruEnum's values: 1 prints "Baik", 0 prints
            // "Rusak", and anything else prints "-".
            if (model.prev_asset_condition == (int)BaruEnum.Ya)
                conditionExistingAssetCell.Add(new Paragraph($"Baik"));
            else if(model.prev_asset_condition == (int)BaruEnum.No)
                conditionExistingAssetCell.Add(new Paragraph($"Rusak"));
            else
                conditionExistingAssetCell.Add(new Paragraph($"-"));

            conditionExistingAssetCell.SetFont(fontText);
            conditionExistingAssetCell.SetFontSize(11f);
            conditionExistingAssetCell.SetTextAlignment(TextAlignment.CENTER);

            //body 2
            var assetRecommendationTitle = new Cell().Add(new Paragraph($"Aset Rekomendasi"));
            assetRecommendationTitle.SetFont(fontText);
            assetRecommendationTitle.SetFontSize(11f);
            assetRecommendationTitle.SetTextAlignment(TextAlignment.CENTER);

            var noAssetRecommendationTitle = new Cell().Add(new Paragraph($"No Aset"));
            noAssetRecommendationTitle.SetFont(fontText);
            noAssetRecommendationTitle.SetFontSize(11f);
            noAssetRecommendationTitle.SetTextAlignment(TextAlignment.CENTER);

            var conditionRecommendationTitle = new Cell().Add(new Paragraph($"Kondisi Aset"));
            conditionRecommendationTitle.SetFont(fontText);
            conditionRecommendationTitle.SetFontSize(11f);
            conditionRecommendationTitle.SetTextAlignment(TextAlignment.CENTER);

            var specRecommendationTitle = new Cell().Add(new Paragraph($"Spesifikasi Rekomendasi"));
            specRecommendationTitle.SetFont(fontText);
            specRecommendationTitle.SetFontSize(11f);
            specRecommendationTitle.SetTextAlignment(TextAlignment.CENTER);

            var noteItTitle = new Cell().Add(new Paragraph($"Note IT"));
            noteItTitle.SetFont(fontText);
            noteItTitle.SetFontSize(11f);
            noteItTitle.SetTextAlignment(TextAlignment.CENTER);

            var parafItTitle = new Cell().Add(new Paragraph($"Paraf IT"));
            parafItTitle.SetFont(fontText);
            parafItTitle.SetFontSize(11f);
            parafItTitle.SetTextAlignment(TextAlignment.CENTER);

            var isNewCell = new Cell();
            // Same mapping as the form title: 1 is "Baru", 0 is "Aset Stock", and anything else is
            // blank. The cell is centred vertically so it lines up with taller neighbours such as
            // the specification text.
            if (model.asset_recommendation == (int)BaruEnum.Ya )
                isNewCell.Add(new Paragraph($"Baru"));
            else if(model.asset_recommendation == (int)BaruEnum.No)
                isNewCell.Add(new Paragraph($"Aset Stock"));
            else
                isNewCell.Add(new Paragraph($""));


            isNewCell.SetFont(fontText);
            isNewCell.SetFontSize(11f);
            isNewCell.SetTextAlignment(TextAlignment.CENTER);
            isNewCell.SetVerticalAlignment(VerticalAlignment.MIDDLE);

            var assetNumberCell = new Cell();
            if (model.asset_number == null)
                assetNumberCell.Add(new Paragraph($""));
            else
                assetNumberCell.Add(new Paragraph($"{model.asset_number}"));

            assetNumberCell.SetFont(fontText);
            assetNumberCell.SetFontSize(11f);
            assetNumberCell.SetTextAlignment(TextAlignment.CENTER);

            var assetConditionCell = new Cell();
            if (model.asset_condition == null)
                assetConditionCell.Add(new Paragraph($""));
            else
                assetConditionCell.Add(new Paragraph($"{model.asset_condition}"));

            assetConditionCell.SetFont(fontText);
            assetConditionCell.SetFontSize(11f);
            assetConditionCell.SetTextAlignment(TextAlignment.CENTER);

            var assetStdSpecCell = new Cell();
            // The specification prints only when a standard is selected. Its line breaks, whether
            // \r\n, a lone \r or \n, are replaced with " | " so it reads as one line. For example,
            // "i5\r\n8GB" becomes "i5 | 8GB".
            if (model.standard_id == null)
                assetStdSpecCell.Add(new Paragraph($""));
            else
                assetStdSpecCell.Add(new Paragraph($"{Regex.Replace(model.standard_desc, @"\r\n?|\n", " | ")}"));

            assetStdSpecCell.SetFont(fontText);
            assetStdSpecCell.SetFontSize(11f);
            assetStdSpecCell.SetTextAlignment(TextAlignment.CENTER);

            var noteItCell = new Cell();
            if (model.it_processed_remark == null)
                noteItCell.Add(new Paragraph($""));
            else
                noteItCell.Add(new Paragraph($"{model.it_processed_remark}"));

            noteItCell.SetFont(fontText);
            noteItCell.SetFontSize(11f);
            noteItCell.SetTextAlignment(TextAlignment.CENTER);

            var parafItCell = new Cell();
            // The IT initials show the signature image saved by Update for an IT role, loaded from
            // the path built earlier from it_sign_path and it_sign. With no signature the cell is
            // empty.
            if (model.it_sign == null)
            {
                parafItCell.Add(new Paragraph($""));
            }
            else
            {
                Image pi = new Image(ImageDataFactory.Create(itSign));
                pi.SetWidth(UnitValue.CreatePercentValue(45));
                pi.SetAutoScale(true);
                parafItCell.Add(pi);
            }
            parafItCell.SetFont(fontText);
            parafItCell.SetFontSize(11f);
            parafItCell.SetTextAlignment(TextAlignment.CENTER);

            //footer
            var checkListTitle = new Cell().Add(new Paragraph($"Checklist"));
            checkListTitle.SetFont(fontText);
            checkListTitle.SetFontSize(11f);
            checkListTitle.SetTextAlignment(TextAlignment.CENTER);

            var checkPointTitle = new Cell().Add(new Paragraph($"Check Point"));
            checkPointTitle.SetFont(fontText);
            checkPointTitle.SetFontSize(11f);
            checkPointTitle.SetTextAlignment(TextAlignment.CENTER);

            var notedHrTitle = new Cell().Add(new Paragraph($"Noted"));
            notedHrTitle.SetFont(fontText);
            notedHrTitle.SetFontSize(11f);
            notedHrTitle.SetTextAlignment(TextAlignment.CENTER);

            var parafHrTitle = new Cell().Add(new Paragraph($"Paraf"));
            parafHrTitle.SetFont(fontText);
            parafHrTitle.SetFontSize(11f);
            parafHrTitle.SetTextAlignment(TextAlignment.CENTER);

            var mppCell = new Cell();
            // The manpower status prints in a smaller 9-point font because it shares a row with
            // the fixed "MPP HC" label.
            if (model.mp_status == (int)MpEnum.NewHire)
                mppCell.Add(new Paragraph($"New Hire"));
            else if (model.mp_status == (int)MpEnum.Existing)
                mppCell.Add(new Paragraph($"Existing"));
            else if (model.mp_status == (int)MpEnum.Replacement)
                mppCell.Add(new Paragraph($"Replacement"));
            else
                mppCell.Add(new Paragraph($""));

            mppCell.SetFont(fontText);
            mppCell.SetFontSize(9f);
            mppCell.SetTextAlignment(TextAlignment.CENTER);

            var mppTextCell = new Cell().Add(new Paragraph($"MPP HC"));
            mppTextCell.SetFont(fontText);
            mppTextCell.SetFontSize(11f);
            mppTextCell.SetTextAlignment(TextAlignment.CENTER);

            var notedHrCell = new Cell();
            if (model.hr_processed_remark == null)
                notedHrCell.Add(new Paragraph($""));
            else
                notedHrCell.Add(new Paragraph($"{model.hr_processed_remark}"));

            notedHrCell.SetFont(fontText);
            notedHrCell.SetFontSize(11f);
            notedHrCell.SetTextAlignment(TextAlignment.CENTER);

            var parafHrCell = new Cell();
            if (model.hr_sign == null)
            {
                parafHrCell.Add(new Paragraph($""));
            }
            else
            {
                Image ph = new Image(ImageDataFactory.Create(hrSign));
                ph.SetWidth(UnitValue.CreatePercentValue(45));
                ph.SetAutoScale(true);
                parafHrCell.Add(ph);
            }
            parafHrCell.SetFont(fontText);
            parafHrCell.SetFontSize(11f);
            parafHrCell.SetTextAlignment(TextAlignment.CENTER);

            var isBudgetCell = new Cell();
            // budget_status is tested against true and false separately, so a third state such as
            // null leaves the cell blank.
            if (model.budget_status == true)
                isBudgetCell.Add(new Paragraph($"On Budget"));
            else if(model.budget_status == false)
                isBudgetCell.Add(new Paragraph($"Out Budget"));
            else
                isBudgetCell.Add(new Paragraph($""));

            isBudgetCell.SetFont(fontText);
            isBudgetCell.SetFontSize(9f);
            isBudgetCell.SetTextAlignment(TextAlignment.CENTER);

            var ccTitle = new Cell().Add(new Paragraph($"BUDGET CC"));
            ccTitle.SetFont(fontText);
            ccTitle.SetFontSize(11f);
            ccTitle.SetTextAlignment(TextAlignment.CENTER);

            var ccCell = new Cell();
            // Budget details print only after cost control has processed the request. When on
            // budget, the period is the year followed by the month code, looked up in DcMonth with
            // budget_month_period as the key.
            if (model.cc_is_process == true)
            {
                if (model.budget_status == true)
                    ccCell.Add(new Paragraph($"Budget Status: On Budget \nPeriode: {model.budget_year_period}-{BssCoreV2.Constant.AppConstant.MonthCode.DcMonth[model.budget_month_period]}"));
                else if(model.budget_status == false)
                    ccCell.Add(new Paragraph($"Budget Status: Off Budget \nPeriode: "));
                else
                    ccCell.Add(new Paragraph($"Budget Status: \nPeriode: "));
            }
            else
            {
                ccCell.Add(new Paragraph($"Budget Status: \nPeriode: "));
            }
            

            ccCell.SetFont(fontText);
            ccCell.SetFontSize(11f);
            ccCell.SetTextAlignment(TextAlignment.LEFT);


            var parafCc = new Cell();
            if (model.cc_sign == null)
            {
                parafCc.Add(new Paragraph($""));
            }
            else
            {
                Image pc = new Image(ImageDataFactory.Create(ccSign));
                pc.SetWidth(UnitValue.CreatePercentValue(45));
                pc.SetAutoScale(true);
                parafCc.Add(pc);
            }
            parafCc.SetFont(fontText);
            parafCc.SetFontSize(11f);
            parafCc.SetTextAlignment(TextAlignment.CENTER);

            // The three headings are aligned left, centre and right so that they spread across the
            // width of the page.
            var proposedByTitle = new Cell().Add(new Paragraph($"Diajukan Oleh"));
            proposedByTitle.SetFont(fontText);
            proposedByTitle.SetFontSize(11f);
            proposedByTitle.SetTextAlignment(TextAlignment.LEFT);
            proposedByTitle.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var knownByTitle = new Cell().Add(new Paragraph($"Diketahui Oleh"));
            knownByTitle.SetFont(fontText);
            knownByTitle.SetFontSize(11f);
            knownByTitle.SetTextAlignment(TextAlignment.CENTER);
            knownByTitle.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var authorizedByTitle = new Cell().Add(new Paragraph($"Disetujui Oleh"));
            authorizedByTitle.SetFont(fontText);
            authorizedByTitle.SetFontSize(11f);
            authorizedByTitle.SetTextAlignment(TextAlignment.RIGHT);
            authorizedByTitle.SetBorder(iText.Layout.Borders.Border.NO_BORDER);


            // Of the signer columns, only the department's is drawn as an image. The other
            // signature cells stay empty. Each of them is 50 units high, so the signature row
            // keeps its height whether or not an image is present.
            var parafDeptCell = new Cell();
            if (detail.dept_sign != null)
            {
                Image pc = new Image(ImageDataFactory.Create(deptSign));
                pc.SetWidth(UnitValue.CreatePercentValue(45));
                pc.SetAutoScale(true);
                parafDeptCell.Add(pc);
            }
            else
            {
                parafDeptCell.Add(new Paragraph($""));
            }
            parafDeptCell.SetFont(fontText);
            parafDeptCell.SetFontSize(11f);
            parafDeptCell.SetTextAlignment(TextAlignment.LEFT);
            parafDeptCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            parafDeptCell.SetHeight(50f);

            var parafPmCell = new Cell().Add(new Paragraph($""));
            parafPmCell.SetFont(fontText);
            parafPmCell.SetFontSize(11f);
            parafPmCell.SetTextAlignment(TextAlignment.LEFT);
            parafPmCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            parafPmCell.SetHeight(50f);

            var parafCcCell = new Cell().Add(new Paragraph($""));
            parafCcCell.SetFont(fontText);
            parafCcCell.SetFontSize(11f);
            parafCcCell.SetTextAlignment(TextAlignment.LEFT);
            parafCcCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            parafCcCell.SetHeight(50f);

            var parafItDevCell = new Cell().Add(new Paragraph($""));
            parafItDevCell.SetFont(fontText);
            parafItDevCell.SetFontSize(11f);
            parafItDevCell.SetTextAlignment(TextAlignment.LEFT);
            parafItDevCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            parafItDevCell.SetHeight(50f);

            var parafItOpCell = new Cell().Add(new Paragraph($""));
            parafItOpCell.SetFont(fontText);
            parafItOpCell.SetFontSize(11f);
            parafItOpCell.SetTextAlignment(TextAlignment.LEFT);
            parafItOpCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            parafItOpCell.SetHeight(50f);

            var parafThinkTankCell = new Cell().Add(new Paragraph($""));
            parafThinkTankCell.SetFont(fontText);
            parafThinkTankCell.SetFontSize(11f);
            parafThinkTankCell.SetTextAlignment(TextAlignment.LEFT);
            parafThinkTankCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            parafThinkTankCell.SetHeight(50f);

            var parafDirectorCell = new Cell().Add(new Paragraph($""));
            parafDirectorCell.SetFont(fontText);
            parafDirectorCell.SetFontSize(11f);
            parafDirectorCell.SetTextAlignment(TextAlignment.LEFT);
            parafDirectorCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);
            parafDirectorCell.SetHeight(50f);

            var nameDeptCell = new Cell();
            // The department signer's name and jabatan come from the HR lookup for detail.dept_by,
            // and are printed only when that nik is set. The PM column below follows the same
            // rule.
            if (detail.dept_by == null)
                nameDeptCell.Add(new Paragraph($""));
            else
                nameDeptCell.Add(new Paragraph($"{Dept.Value.name}"));

            nameDeptCell.SetFont(fontBold);
            nameDeptCell.SetUnderline(1.5f, -2f);
            nameDeptCell.SetFontSize(9f);
            nameDeptCell.SetTextAlignment(TextAlignment.CENTER);
            nameDeptCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var namePmCell = new Cell();
            if (detail.pm_by == null)
                namePmCell.Add(new Paragraph($""));
            else
                namePmCell.Add(new Paragraph($"{PM.Value.name}"));
            namePmCell.SetFont(fontBold);
            namePmCell.SetUnderline(1.5f, -2f);
            namePmCell.SetFontSize(9f);
            namePmCell.SetTextAlignment(TextAlignment.CENTER);
            namePmCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            // The cost control, IT, thinktank and director columns print fixed names and titles
            // rather than looked-up ones.
            var nameCcCell = new Cell();
            nameCcCell.Add(new Paragraph($"Andi Wijaya"));
            nameCcCell.SetFont(fontBold);
            nameCcCell.SetUnderline(1.5f, -2f);
            nameCcCell.SetFontSize(9f);
            nameCcCell.SetTextAlignment(TextAlignment.CENTER);
            nameCcCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var nameIt1Cell = new Cell();
            nameIt1Cell.Add(new Paragraph($"Bayu Pratama"));
            nameIt1Cell.SetFont(fontBold);
            nameIt1Cell.SetUnderline(1.5f, -2f);
            nameIt1Cell.SetFontSize(9f);
            nameIt1Cell.SetTextAlignment(TextAlignment.CENTER);
            nameIt1Cell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var nameIt2Cell = new Cell();
            nameIt2Cell.Add(new Paragraph($"Citra Lestari"));
            nameIt2Cell.SetFont(fontBold);
            nameIt2Cell.SetUnderline(1.5f, -2f);
            nameIt2Cell.SetFontSize(9f);
            nameIt2Cell.SetTextAlignment(TextAlignment.CENTER);
            nameIt2Cell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var nameTT1Cell = new Cell();
            nameTT1Cell.Add(new Paragraph($"Dedi Kurniawan"));
            nameTT1Cell.SetFont(fontBold);
            nameTT1Cell.SetUnderline(1.5f, -2f);
            nameTT1Cell.SetFontSize(9f);
            nameTT1Cell.SetTextAlignment(TextAlignment.CENTER);
            nameTT1Cell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var nameDr1Cell = new Cell();
            nameDr1Cell.Add(new Paragraph($"Eko Saputra"));
            nameDr1Cell.SetFont(fontBold);
            nameDr1Cell.SetUnderline(1.5f, -2f);
            nameDr1Cell.SetFontSize(9f);
            nameDr1Cell.SetTextAlignment(TextAlignment.CENTER);
            nameDr1Cell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var jobTitleDeptCell = new Cell();
            if (detail.dept_by == null)
                jobTitleDeptCell.Add(new Paragraph($""));
            else
                jobTitleDeptCell.Add(new Paragraph($"{Dept.Value.jabatan}"));
            jobTitleDeptCell.SetFont(fontText);
            jobTitleDeptCell.SetFontSize(9f);
            jobTitleDeptCell.SetTextAlignment(TextAlignment.CENTER);
            jobTitleDeptCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var jobTitlePmCell = new Cell();
            if (detail.pm_by == null)
                jobTitlePmCell.Add(new Paragraph($""));
            else
                jobTitlePmCell.Add(new Paragraph($"{PM.Value.jabatan}"));
            jobTitlePmCell.SetFont(fontText);
            jobTitlePmCell.SetFontSize(9f);
            jobTitlePmCell.SetTextAlignment(TextAlignment.CENTER);
            jobTitlePmCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);


            var jobTitleCcCell = new Cell();
            jobTitleCcCell.Add(new Paragraph($"Cost Control"));
            jobTitleCcCell.SetFont(fontText);
            jobTitleCcCell.SetFontSize(9f);
            jobTitleCcCell.SetTextAlignment(TextAlignment.CENTER);
            jobTitleCcCell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var jobTitleIt1Cell = new Cell();
            jobTitleIt1Cell.Add(new Paragraph($"Kasie IT Dev"));
            jobTitleIt1Cell.SetFont(fontText);
            jobTitleIt1Cell.SetFontSize(9f);
            jobTitleIt1Cell.SetTextAlignment(TextAlignment.CENTER);
            jobTitleIt1Cell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var jobTitleIt2Cell = new Cell();
            jobTitleIt2Cell.Add(new Paragraph($"Kasie IT Ops"));
            jobTitleIt2Cell.SetFont(fontText);
            jobTitleIt2Cell.SetFontSize(9f);
            jobTitleIt2Cell.SetTextAlignment(TextAlignment.CENTER);
            jobTitleIt2Cell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var jobTitleTT1Cell = new Cell();
            jobTitleTT1Cell.Add(new Paragraph($"Thinktank"));
            jobTitleTT1Cell.SetFont(fontText);
            jobTitleTT1Cell.SetFontSize(9f);
            jobTitleTT1Cell.SetTextAlignment(TextAlignment.CENTER);
            jobTitleTT1Cell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

            var jobTitleDr1Cell = new Cell();
            jobTitleDr1Cell.Add(new Paragraph($"Direktur"));
            jobTitleDr1Cell.SetFont(fontText);
            jobTitleDr1Cell.SetFontSize(9f);
            jobTitleDr1Cell.SetTextAlignment(TextAlignment.CENTER);
            jobTitleDr1Cell.SetBorder(iText.Layout.Borders.Border.NO_BORDER);


            // A cell belongs to one table, so only the table that is printed takes the shared cells.
            if (site != "JKT")
            {
                // Cells are added row by row, so the order is signature space, then names, then
                // job titles, each from left to right. Adding or removing a signer means changing
                // the column count and inserting one cell into each of the three rows at the same
                // position.
                tableSign22Col1.AddCell(parafDeptCell);
                tableSign22Col1.AddCell(parafPmCell);
                tableSign22Col1.AddCell(parafCcCell);
                tableSign22Col1.AddCell(parafItDevCell);
                tableSign22Col1.AddCell(parafItOpCell);
                tableSign22Col1.AddCell(parafThinkTankCell);
                tableSign22Col1.AddCell(parafDirectorCell);
                tableSign22Col1.AddCell(nameDeptCell);
                tableSign22Col1.AddCell(namePmCell);
                tableSign22Col1.AddCell(nameCcCell);
                tableSign22Col1.AddCell(nameIt1Cell);
                tableSign22Col1.AddCell(nameIt2Cell);
                tableSign22Col1.AddCell(nameTT1Cell);
                tableSign22Col1.AddCell(nameDr1Cell);
                tableSign22Col1.AddCell(jobTitleDeptCell);
                tableSign22Col1.AddCell(jobTitlePmCell);
                tableSign22Col1.AddCell(jobTitleCcCell);
                tableSign22Col1.AddCell(jobTitleIt1Cell);
                tableSign22Col1.AddCell(jobTitleIt2Cell);
                tableSign22Col1.AddCell(jobTitleTT1Cell);
                tableSign22Col1.AddCell(jobTitleDr1Cell);

                tableSignAttachment3.Add(tableSign22Col1);
            }
            else
            {
                // The same cells as the seven-column grid, minus parafPmCell, namePmCell and
                // jobTitlePmCell. This keeps 18 cells in a six-column grid.
                tableSign22Col.AddCell(parafDeptCell);
                tableSign22Col.AddCell(parafCcCell);
                tableSign22Col.AddCell(parafItDevCell);
                tableSign22Col.AddCell(parafItOpCell);
                tableSign22Col.AddCell(parafThinkTankCell);
                tableSign22Col.AddCell(parafDirectorCell);
                tableSign22Col.AddCell(nameDeptCell);
                tableSign22Col.AddCell(nameCcCell);
                tableSign22Col.AddCell(nameIt1Cell);
                tableSign22Col.AddCell(nameIt2Cell);
                tableSign22Col.AddCell(nameTT1Cell);
                tableSign22Col.AddCell(nameDr1Cell);
                tableSign22Col.AddCell(jobTitleDeptCell);
                tableSign22Col.AddCell(jobTitleCcCell);
                tableSign22Col.AddCell(jobTitleIt1Cell);
                tableSign22Col.AddCell(jobTitleIt2Cell);
                tableSign22Col.AddCell(jobTitleTT1Cell);
                tableSign22Col.AddCell(jobTitleDr1Cell);

                tableSignAttachment2.Add(tableSign22Col);
            }

            tableSign.AddCell(proposedByTitle);
            tableSign.AddCell(knownByTitle);
            tableSign.AddCell(authorizedByTitle);

            tableSignAttachment1.Add(tableSign);

            // Four cells per row: the headings first, then the MPP row (status, label, HR note, HR
            // initials), then the budget row (status, label, details, cost control initials).
            tableSignFooter.AddCell(checkListTitle);
            tableSignFooter.AddCell(checkPointTitle);
            tableSignFooter.AddCell(notedHrTitle);
            tableSignFooter.AddCell(parafHrTitle);
            tableSignFooter.AddCell(mppCell);
            tableSignFooter.AddCell(mppTextCell);
            tableSignFooter.AddCell(notedHrCell);
            tableSignFooter.AddCell(parafHrCell);
            tableSignFooter.AddCell(isBudgetCell);
            tableSignFooter.AddCell(ccTitle);
            tableSignFooter.AddCell(ccCell);
            tableSignFooter.AddCell(parafCc);

            tableSpace3.Add(tableSignFooter);

            tableSignBodyBottom.AddCell(assetRecommendationTitle);
            tableSignBodyBottom.AddCell(noAssetRecommendationTitle);
            tableSignBodyBottom.AddCell(conditionRecommendationTitle);
            tableSignBodyBottom.AddCell(specRecommendationTitle);
            tableSignBodyBottom.AddCell(noteItTitle);
            tableSignBodyBottom.AddCell(parafItTitle);
            tableSignBodyBottom.AddCell(isNewCell);
            tableSignBodyBottom.AddCell(assetNumberCell);
            tableSignBodyBottom.AddCell(assetConditionCell);
            tableSignBodyBottom.AddCell(assetStdSpecCell);
            tableSignBodyBottom.AddCell(noteItCell);
            tableSignBodyBottom.AddCell(parafItCell);

            tableSpace2.Add(tableSignBodyBottom);

            // The eight titles come first and then the eight values in the same order, so each
            // value sits under its title.
            tableFooter.AddCell(namaTitle);
            tableFooter.AddCell(nikTitle);
            tableFooter.AddCell(positionTitle);
            tableFooter.AddCell(askedAssetTitle);
            tableFooter.AddCell(assetOwnershipTitle);
            tableFooter.AddCell(noExistingAssetTitle);
            tableFooter.AddCell(specExistingAssetTitle);
            tableFooter.AddCell(conditionExistingAssetTitle);
            tableFooter.AddCell(nameCell);
            tableFooter.AddCell(nikCell);
            tableFooter.AddCell(positionCell);
            tableFooter.AddCell(askedAssetCell);
            tableFooter.AddCell(assetOwnershipCell);
            tableFooter.AddCell(noExistingAssetCell);
            tableFooter.AddCell(specExistingAssetCell);
            tableFooter.AddCell(conditionExistingAssetCell);

            tableSpace1.Add(tableFooter);

            // The order of these additions is the vertical order of the form: header block,
            // remark, requester table, IT table, checklist, notes, signature headings, and then
            // the signature grid chosen by site.
            tableBody.AddCell(logoCell);
            tableBody.AddCell(footerCell);
            tableBody.AddCell(noDocTitleFooterCell);
            tableBody.AddCell(noDocFooterCell);
            tableBody.AddCell(attachTitleFooterCell);
            tableBody.AddCell(attachFooterCell);
            tableBody.AddCell(hrTitleFooterCell);
            tableBody.AddCell(hrFooterCell);
            tableBody.AddCell(siteTitleFooterCell);
            tableBody.AddCell(siteFooterCell);
            tableBody.AddCell(departmentTitleFooterCell);
            tableBody.AddCell(deptFooterCell);
            tableBody.AddCell(dateTitleFooterCell);
            tableBody.AddCell(dateFooterCell);
            tableBody.AddCell(remarkFooterCell);
            tableBody.AddCell(tableSpace1);
            tableBody.AddCell(tableSpace2);
            tableBody.AddCell(tableSpace3);
            tableBody.AddCell(notation1);
            tableBody.AddCell(notation2);
            tableBody.AddCell(notation3);
            tableBody.AddCell(notation4);
            tableBody.AddCell(notation5);
            tableBody.AddCell(notation6);
            tableBody.AddCell(tableSignAttachment1);

            if (Session["site"].ToString() != "JKT")
            {
                tableBody.AddCell(tableSignAttachment3);
            }
            else
            {
                tableBody.AddCell(tableSignAttachment2);
            }
            // Adding the outer table lays out the form pages in the destination now, ahead of the
            // merged pages.
            doc.Add(tableBody);

            pdfDoc.SetDefaultPageSize(PageSize.A4);
            pdfDocFile.SetDefaultPageSize(PageSize.A4);

            // Page counts give full ranges for the merges. Pages are copied from page 1 through
            // the last page of each source.
            int n = pdfDocFile.GetNumberOfPages();
            int n1 = pdfDoc.GetNumberOfPages();
            int n2 = 0;

            // The merger appends to the destination after the form pages: SO pages first, then
            // jobdesc pages. SetCloseSourceDocuments(true) closes each source document after it
            // has been merged.
            PdfMerger merger = new PdfMerger(pdfDocDest);
            merger
                .SetCloseSourceDocuments(true)
                .Merge(pdfDocFile, 1, n)
                .Merge(pdfDoc, 1, n1);

            // The budget PDF is optional and is merged last, only when model.req_detail has a
            // budget path.
            if (model.req_detail.budget_path != null)
            {
                PdfDocument pdfDocFile2 = new PdfDocument(new PdfReader(fileBudgetLoc));
                pdfDocFile2.SetDefaultPageSize(PageSize.A4);

                n2 = pdfDocFile2.GetNumberOfPages();

                merger
                    .SetCloseSourceDocuments(true)
                    .Merge(pdfDocFile2, 1, n2);
            }

            // Closing the layout Document also closes the destination PdfDocument and its writer,
            // which finishes the file on disk. It must come before the file is read back below.
            doc.Close();

            byte[] byteInfo = System.IO.File.ReadAllBytes(pdfDestLoc);
            string mimeType = System.Web.MimeMapping.GetMimeMapping(pdfDestLoc);

            ContentDisposition cd = new ContentDisposition
            {
                FileName = System.IO.Path.GetFileName(pdfDestLoc),
                Inline = true
            };
            // The Content-Disposition header marks the response as inline with the PDF's file
            // name, but the body written below is the JSON result.
            Response.AppendHeader("Content-Disposition", cd.ToString());

            // The reply holds the virtual path, with "~", of the merged file. For example,
            // ~/Content/Doc/ITSM/IT/R01/R01.pdf.
            result.Value = string.Format(pdfFormat, newPath);
            result.StatusCode = (int)AppRespondCode.STATUS_OK;
            result.StatusMessage = string.Format(AppMessage.AMS_GENERATE_REQ_SUCCESS, model.req_number);

            ActionResult jSonResult = new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
            return jSonResult;
        }

        /// <summary>
        /// Records one approval step. The caller's session role selects which signer fields on
        /// model or detail receive the caller's nik, along with a signature file name
        /// {nik}_{suffix}.png in the request folder. Then the first non-null encoded signature in a
        /// fixed field order is decoded and written to that file. The role is passed to the service
        /// as signedRole only when an image was written.
        /// </summary>
        [HttpPost]
        [Route("update")]
        public ActionResult Update(RequestViewModel model, RequestDetailViewModel detail)
        {
            // The folder path ends with "/", so the resolved savePath keeps a trailing separator.
            // "{0}" in the signature patterns is then filled with it, giving for example
            // ...\ITSM\IT\R01\123_it_sign.png for nik 123.
            var newPath = "~/Content/Doc/ITSM/" + model.req_dept + "/" + model.req_number + "/";
            var savePath = EnsureWithin(Server.MapPath("~/Content/Doc/ITSM"), Server.MapPath(newPath));

            var signature = string.Empty;
            var resultSignature = string.Empty;
            var signedRole = string.Empty;
            ResultModel<RequestViewModel> result = new ResultModel<RequestViewModel>();

            // Each branch handles one role code or pair of codes. Codes not listed here leave
            // signature, resultSignature and signedRole empty and set no signer fields.
            if (Session["role_id"].ToString() == "SIH" || Session["role_id"].ToString() == "SIS")
            {
                model.it_processed_by = Session["nik"].ToString();
                signature = "{0}" + model.it_processed_by + "_it_sign.png";
                resultSignature = string.Format(signature, savePath);

                // The file name and the virtual folder, with "~" and trailing "/", are stored
                // separately. GenerateFormRequest joins them with "/" and passes the result to
                // MapPath to load the image.
                model.it_sign = model.it_processed_by + "_it_sign.png";
                model.it_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "SHR")
            {
                model.hr_processed_by = Session["nik"].ToString();
                signature = "{0}" + model.hr_processed_by + "_hr_sign.png";
                resultSignature = string.Format(signature, savePath);

                model.hr_sign = model.hr_processed_by + "_hr_sign.png";
                model.hr_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "SCC")
            {
                model.cc_processed_by = Session["nik"].ToString();
                signature = "{0}" + model.cc_processed_by + "_cc_sign.png";
                resultSignature = string.Format(signature, savePath);

                model.cc_sign = model.cc_processed_by + "_cc_sign.png";
                model.cc_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "KHO" || Session["role_id"].ToString() == "KST")
            {
                // The department-head roles fill detail.dept_by. GenerateFormRequest uses that
                // field both for the signature image and for the HR lookup of the printed name and
                // jabatan.
                detail.dept_by = Session["nik"].ToString();
                signature = "{0}" + detail.dept_by + "_dept_sign.png";
                resultSignature = string.Format(signature, savePath);

                detail.dept_sign = detail.dept_by + "_dept_sign.png";
                detail.dept_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "PMS")
            {
                detail.pm_by = Session["nik"].ToString();
                signature = "{0}" + detail.pm_by + "_pm_sign.png";
                resultSignature = string.Format(signature, savePath);

                detail.pm_sign = detail.pm_by + "_pm_sign.png";
                detail.pm_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "CC")
            {
                detail.cc_by = Session["nik"].ToString();
                signature = "{0}" + detail.cc_by + "_cost_control_sign.png";
                resultSignature = string.Format(signature, savePath);

                detail.cc_sign = detail.cc_by + "_cost_control_sign.png";
                detail.cc_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "ITD")
            {
                detail.it_dev_by = Session["nik"].ToString();
                signature = "{0}" + detail.it_dev_by + "_itd_sign.png";
                resultSignature = string.Format(signature, savePath);

                detail.it_dev_sign = detail.it_dev_by + "_itd_sign.png";
                detail.it_dev_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "ITO")
            {
                detail.it_ops_by = Session["nik"].ToString();
                signature = "{0}" + detail.it_ops_by + "_ito_sign.png";
                resultSignature = string.Format(signature, savePath);

                detail.it_ops_sign = detail.it_ops_by + "_ito_sign.png";
                detail.it_ops_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "THT")
            {
                detail.thinktank_by = Session["nik"].ToString();
                signature = "{0}" + detail.thinktank_by + "_thinktank_sign.png";
                resultSignature = string.Format(signature, savePath);

                detail.thinktank_sign = detail.thinktank_by + "_thinktank_sign.png";
                detail.thinktank_sign_path = newPath;
            }
            else if (Session["role_id"].ToString() == "DIR")
            {
                detail.director_by = Session["nik"].ToString();
                signature = "{0}" + detail.director_by + "_director_sign.png";
                resultSignature = string.Format(signature, savePath);

                detail.director_sign = detail.director_by + "_director_sign.png";
                detail.director_sign_path = newPath;
            }

            // Only the first non-null encoded field in this order is used, whatever the caller's
            // role, and it is always written to the file name chosen by the role above. Writing
            // needs resultSignature to have been set by one of those role branches.
            if(detail.dept_sign_encode != null)
            {
                var encodeText = detail.dept_sign_encode;
                // The value is expected in data-URL form, such as
                // "data:image/png;base64,<payload>". Taking the text after the first comma leaves
                // the base64 payload. Text without a comma makes the [1] index throw.
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                // WriteAllBytes creates the file or overwrites it, so signing again under the same
                // role and nik replaces the earlier image.
                System.IO.File.WriteAllBytes(resultSignature, ba);

                // signedRole is set only once an image has actually been written. When no encoded
                // field is present it stays empty, and the service receives an empty role.
                signedRole = Session["role_id"].ToString();

            }else if(model.it_encode != null)
            {
                var encodeText = model.it_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }
            else if(model.hr_encode != null)
            {
                var encodeText = model.hr_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }
            else if(model.cc_encode != null)
            {
                var encodeText = model.cc_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }
            else if (detail.pm_sign_encode != null)
            {
                var encodeText = detail.pm_sign_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }
            else if (detail.cc_sign_encode != null)
            {
                var encodeText = detail.cc_sign_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }
            else if (detail.it_dev_sign_encode != null)
            {
                var encodeText = detail.it_dev_sign_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }
            else if (detail.it_ops_sign_encode != null)
            {
                var encodeText = detail.it_ops_sign_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }
            else if (detail.thinktank_sign_encode != null)
            {
                var encodeText = detail.thinktank_sign_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }
            else if (detail.director_sign_encode != null)
            {
                var encodeText = detail.director_sign_encode;
                var encode = encodeText.Split(',')[1];
                byte[] ba = Convert.FromBase64String(encode);
                System.IO.File.WriteAllBytes(resultSignature, ba);

                signedRole = Session["role_id"].ToString();
            }


            // created_by is overwritten with the session nik, so on update it records who made
            // this change rather than the original requester.
            model.created_by = Session["nik"].ToString();
            result = _svc.Update(model, detail, signedRole);

            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }

        [HttpPost]
        [Route("delete")]
        public ActionResult Delete(RequestViewModel model, RequestDetailViewModel detail)
        {
            // Deletion is passed straight to the service with the bound models. This action reads
            // no session values and touches no files.
            ResultModel<RequestViewModel> result = _svc.Delete(model, detail);
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet, MaxJsonLength = int.MaxValue };
        }
    }
}
