/*
 * Serves JSON endpoints for listing, inserting and signing asset handout records, and for
 * rendering a handout form as a PDF on disk. Listing and inserting pass straight through to the
 * asset handout service, using values taken from the session. The update endpoint first decodes a
 * posted base64 signature into a PNG under the request's document folder. It records that file's
 * name and virtual folder on the model before saving through the service. The form endpoint reads
 * those sign names and folders back from the posted model to embed the images, looks up both
 * signers through the employee service, and writes nested iText tables into an A4 PDF. Both
 * file-writing endpoints reject a path that resolves outside the document root, and each action
 * answers with a JsonResult wrapping a result model.
 */
using BssCoreV2.Constant;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using ItServiceV1.Service.Ams;
using ItServiceV1.ViewModel.Ams;
using HrServiceV1.Service.Erp;
using iText.IO.Image;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Layout.Renderer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Web;
using System.Web.Mvc;

namespace ITSM.Controllers.api
{
    /// <summary>
    /// Actions are attribute-routed under this prefix, and each one accepts POST only; AllowGet on
    /// the responses does not change that.
    /// </summary>
    [RoutePrefix("api/ba/serahterima")]
    public class AssetHandoutApiController : Controller
    {
        /// <summary>
        /// Handout record service used by Get, Insert and Update, set by either constructor.
        /// </summary>
        private AssetHandoutService _svc;
        /// <summary>
        /// Employee lookup service, used only by GenerateHandoutForm to resolve both signers by
        /// nik.
        /// </summary>
        private EmployeeService _hrSvc;

        /// <summary>
        /// Used when the controller is created without injected services; it builds its own service
        /// instances.
        /// </summary>
        public AssetHandoutApiController()
        {
            this._svc = new AssetHandoutService();
            this._hrSvc = new EmployeeService();
        }

        /// <summary>
        /// Stores the given service instances as they are, so a caller such as a test or container
        /// can supply them.
        /// </summary>
        public AssetHandoutApiController(AssetHandoutService svc, EmployeeService hrSvc)
        {
            this._svc = svc;
            this._hrSvc = hrSvc;
        }

        /// <summary>
        /// Lists handout records for a site and department, filtered by the service with the
        /// caller's own site passed alongside.
        /// </summary>
        [HttpPost]
        [Route("get")]
        public ActionResult Get(string site, string dept)
        {
            // Session must hold "site". A missing entry is null and ToString throws, so a session
            // without it fails before the service is called.
            var userSite = Session["site"].ToString();

            // A null or empty site falls back to the caller's own site. For example, site "" with
            // session site "A" queries "A". The service still gets userSite as a separate first
            // argument.
            site = !string.IsNullOrEmpty(site) ? site : userSite;

            ResultModel<List<AssetHandoutViewModel>> results = _svc.Get(userSite, site,dept);
            // MaxJsonLength is raised to Int32.MaxValue so that large result lists do not exceed
            // the serializer's default length limit.
            return new JsonResult
            {
                Data = results,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = Int32.MaxValue
            };
        }




        /// <summary>
        /// Saves a new handout record, stamping it with the caller's nik.
        /// </summary>
        [HttpPost]
        [Route("insert")]
        public ActionResult Insert(AssetHandoutViewModel model)
        {
            // The creator always comes from the session nik and overwrites whatever the client
            // posted in created_by.
            model.created_by = Session["nik"].ToString();
            ResultModel<AssetHandoutViewModel> results = _svc.Insert(model);
            return new JsonResult
            {
                Data = results,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = Int32.MaxValue
            };
        }

        /// <summary>
        /// Stores one signer's signature image and saves the model with that signer's nik and the
        /// image's name and folder. Which signer is written depends on the caller's role.
        /// </summary>
        [HttpPost]
        [Route("update")]
        public ActionResult Update(AssetHandoutViewModel model)
        {
            // Builds one virtual folder per department and request number, ending in a slash so
            // file names can be appended directly. For example, req_dept "HR" and req_number "R01"
            // give "~/Content/Doc/ITSM/HR/R01/".
            string dirPath = "~/Content/Doc/ITSM/" + model.req_dept + "/" + model.req_number + "/";
            string serverPath = Server.MapPath(dirPath);
            string filename = string.Empty;
            string fullpath = string.Empty;
            string roleType = string.Empty;

            ResultModel<AssetHandoutViewModel> results = new ResultModel<AssetHandoutViewModel>();

            // Request fields that resolve outside the document root are rejected before anything
            // is written. For example, a req_dept such as "..\..\x" would point above it. A
            // rejected request returns a bad-request result and the service is never called.
            if (!IsUnderDocRoot(serverPath))
            {
                results.StatusCode = (int)AppRespondCode.STATUS_BAD_REQUEST;
                results.StatusMessage = "Invalid document path.";
                return new JsonResult
                {
                    Data = results,
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    MaxJsonLength = Int32.MaxValue
                };
            }

            #region Process
            /*
             * 1. jika IH/IS -> String IT Sign
             * 2. jika SHO/SSS -> User Sign 
             */
            if (Session["role_id"].ToString() == "SIH" || Session["role_id"].ToString() == "SIS")
            {
                // An exact role match on SIH or SIS makes the caller the IT signer. Their nik
                // becomes it_process_by and names the file: nik "12345" gives
                // "12345handout_it_sign.png" inside serverPath.
                model.it_process_by = Session["nik"].ToString();
                // The {0} placeholder is filled with serverPath on the next line, so fullpath is
                // the physical file. it_sign_name and it_sign_path keep the virtual pieces that
                // GenerateHandoutForm later joins back into a path.
                filename = "{0}" + model.it_process_by + "handout_it_sign.png";
                fullpath = string.Format(filename, serverPath);
                model.it_sign_name = model.it_process_by + "handout_it_sign.png";
                model.it_sign_path = dirPath;
            }
            else if (new List<string>() { "SHO", "SSS", "KSO", "KSS", "KHO", "KST", "PMS" }.Any(x => Session["role_id"].ToString().Contains(x)))
            {
                // Any other role whose id contains one of these codes as a substring is the
                // accepting user. SIH and SIS never get here because the first branch takes them.
                // A role matching neither branch leaves fullpath empty and leaves the signer
                // fields as posted.
                model.user_accept_by = Session["nik"].ToString();
                filename = "{0}" + model.user_accept_by + "handout_user_sign.png";
                fullpath = string.Format(filename, serverPath);
                model.user_sign_name = model.user_accept_by + "handout_user_sign.png";
                model.user_sign_path = dirPath;
            }

            // At most one image is written per call, and the IT field wins if both are posted. The
            // target file comes from the role branch, not from which field was sent. So an IT role
            // that posts only user_sign_encode still writes to "...handout_it_sign.png".
            if (model.it_sign_encode != null)
            {
                var base64Data = model.it_sign_encode;
                // Expects a data URL such as "data:image/png;base64,<payload>" and keeps the text
                // after the first comma. Input without a comma throws IndexOutOfRangeException,
                // and bad base64 throws FormatException. Neither exception is caught in this
                // method.
                string base64EncodeResult = base64Data.Split(new char[] { ',' })[1];
                byte[] bytes = Convert.FromBase64String(base64EncodeResult);

                // WriteAllBytes replaces any existing file of the same name, so signing again
                // overwrites the earlier image. It does not create folders, so the request folder
                // must already exist. An empty fullpath, left when no role branch matched, throws.
                System.IO.File.WriteAllBytes(fullpath, bytes);
                roleType = Session["role_id"].ToString();
            }
            else if (model.user_sign_encode != null)
            {
                var base64Data = model.user_sign_encode;
                string base64EncodeResult = base64Data.Split(new char[] { ',' })[1];
                byte[] bytes = Convert.FromBase64String(base64EncodeResult);

                System.IO.File.WriteAllBytes(fullpath, bytes);
                roleType = Session["role_id"].ToString();
            }

            // The model, now carrying the signer's nik and the image name and folder, is sent
            // through the same service call that Insert uses. How an existing record is matched is
            // decided inside the service.
            results = _svc.Insert(model);


            #endregion

            return new JsonResult
            {
                Data = results,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = Int32.MaxValue
            };
        }

        /// <summary>
        /// Renders the handout form to a PDF under the document root and returns its virtual path
        /// in the result. Failures are reported in the result model rather than thrown.
        /// </summary>
        [HttpPost]
        [Route("generate/form")]
        public ActionResult GenerateHandoutForm(AssetHandoutViewModel model)
        {
            ResultModel<string> results = new ResultModel<string>();


            // The output name joins the asset code and the accepting user's nik. For example,
            // asset "A1" and nik "555" give ".../R01/SERAH_TERIMAA1_555". The same asset and user
            // therefore always regenerate onto one file.
            string dirPath = "~/Content/Doc/ITSM/" + model.req_dept + "/" + model.req_number + "/SERAH_TERIMA" + model.asset_code + "_" + model.user_accept_by;

            // The logo is read from a fixed image path on every call. If it is missing,
            // ImageDataFactory throws inside the try and the result reports an error.
            string reportPath = HttpContext.Server.MapPath("~/Content/img/logo-ralrarex-tambang.jpg");
            string filePath = Server.MapPath(dirPath);
            string pdfMaster = "{0}.pdf";
         
            // pdfMaster only appends ".pdf", so here it gives the physical output file. Applied to
            // dirPath at the end, it gives the virtual path returned to the client.
            string pdfPath = string.Format(pdfMaster, filePath);

            // Checks the final PDF path, including the asset code and nik segments, against the
            // document root before any file is created.
            if (!IsUnderDocRoot(pdfPath))
            {
                results.StatusCode = (int)AppRespondCode.STATUS_BAD_REQUEST;
                results.StatusMessage = "Invalid document path.";
                return new JsonResult
                {
                    Data = results,
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    MaxJsonLength = Int32.MaxValue
                };
            }

            TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;

            string signImagePath = string.Empty;
            string userSignImagePath = string.Empty;
            string base64String = string.Empty;

            // Sign images are found from the name and folder carried by the posted model, normally
            // the values Update stored. When a name is null its path stays empty and that
            // signature cell gets no image.
            if (model.it_sign_name != null)
            {
                signImagePath = Server.MapPath(model.it_sign_path + "/" + model.it_sign_name);
            }
            if (model.user_sign_name != null)
            {
                userSignImagePath = Server.MapPath(model.user_sign_path + "/" + model.user_sign_name);
            }

            #region IText7

            // Any failure from here on, such as a missing session site, a lookup error, an
            // unreadable image or a PDF write error, becomes an internal-error result in the
            // catch.
            try
            {
                var userSite = Session["site"].ToString();

                // Both signers are looked up even when their nik is null. Each lookup result is
                // only dereferenced in cells guarded by a non-null check on the matching nik
                // field.
                var employeeUserAccept = _hrSvc.GetByNik(model.user_accept_by);
                var employeeItProcess = _hrSvc.GetByNik(model.it_process_by);


                #region PDF Init
                // PdfWriter creates the file at pdfPath at once, replacing any earlier form. The
                // target folder must already exist.
                PdfDocument document = new PdfDocument(new PdfWriter(pdfPath));
                document.SetDefaultPageSize(PageSize.A4);
                

                // The layout Document wraps the PdfDocument. Closing it at the end also closes the
                // PdfDocument and writer, which completes the file on disk.
                iText.Layout.Document doc = new iText.Layout.Document(document);

                // Times-Roman is one of the standard PDF fonts, so no font file is needed. Every
                // text cell in the form uses this font.
                PdfFont font = iText.Kernel.Font.PdfFontFactory.CreateFont("Times-Roman");
                PdfFont font2 = iText.Kernel.Font.PdfFontFactory.CreateFont("Times-Bold");
                var textInfo2 = new CultureInfo("en-US", false).TextInfo;
                #endregion

                #region Content Definition
                //--Image logo
                iText.Layout.Element.Image logo = new iText.Layout.Element.Image(iText.IO.Image.ImageDataFactory.Create(reportPath));

                #region Content Table Define
                //--Content 1
                Table table1 = new Table(new float[] { 200f, 200f, 200f, 200f });
                // Column widths are relative. table1, table2 and table4 have four equal columns.
                // table3 has six, giving each of the two signers a label, colon and value triplet
                // in proportions 165:25:200.
                Table table2 = new Table(new float[] { 200f, 200f, 200f, 200f });
                Table table3 = new Table(new float[] { 165f, 25f, 200f, 165f, 25f, 200f });
                Table table4 = new Table(new float[] { 200f, 200f, 200f, 200f });
                #endregion

                #region Content Table 1
                // The logo is sized to 45% of its cell's width, and auto-scale keeps it within the
                // cell while preserving its aspect ratio.
                logo.SetWidth(UnitValue.CreatePercentValue(45f));
                logo.SetAutoScale(true);

                // Cell arguments are row span, then column span, and iText raises a span of 0 to
                // 1. The header row is therefore the logo (one column), the address (two) and the
                // site name (one), each two rows tall, which fills all four columns.
                Cell cell1 = new Cell(2, 0).Add(logo);
                cell1.SetVerticalAlignment(VerticalAlignment.MIDDLE);

                Cell cell2 = new Cell(2, 2);
                cell2.Add(new Paragraph("PT.EXAMPLE CORP Jl. Contoh Raya No.1, Kota Contoh 00000, Indonesia."));
                cell2.SetFont(font);
                cell2.SetFontSize(11f);
                cell2.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell2.SetTextAlignment(TextAlignment.LEFT);


                // The large centred header text is the session site of the caller generating the
                // form, not a value from the model.
                Cell cell3 = new Cell(2, 0).Add(new Paragraph(userSite));
                cell3.SetFont(font);
                cell3.SetFontSize(24f);
                cell3.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell3.SetTextAlignment(TextAlignment.CENTER);

                // Full-width title cell, with the handout number on the second line after the
                // explicit line break.
                Cell cell4 = new Cell(0, 4);
                cell4.Add(new Paragraph("BERITA ACARA SERAH TERIMA BARANG\r\n" + model.handout_number));
                cell4.SetFont(font);
                cell4.SetFontSize(11f);
                cell4.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell4.SetTextAlignment(TextAlignment.CENTER);
                cell4.SetBorder(Border.NO_BORDER);

                // The opening sentence spans two rows and all four columns. It is left blank when
                // the model has no handout date.
                Cell cell5 = new Cell(2, 4);
                if (model.handout_date == null)
                    cell5.Add(new Paragraph(""));
                else
                {
                    // The month number is turned into a string without padding, so day 5 of month
                    // 3 produces the key "3", not "03". DcMonth must answer for each month number
                    // in that form, or the lookup fails into the catch.
                    string day = model.handout_date.Value.Day.ToString();
                    string month = model.handout_date.Value.Month.ToString();
                    string year = model.handout_date.Value.Year.ToString();
                    string output = day + "-" + AppConstant.MonthCode.DcMonth[month] + "-" + year;

                    cell5.Add(new Paragraph(@"Dalam rangka menunjang pelaksanaan tugas dan tanggung jawab, maka pada hari ini tanggal "
                    +
                    output
                    +
                    " Telah dilakukan serah terima barang, sebagai berikut :"));
                }

                cell5.SetFont(font);
                cell5.SetFontSize(11f);
                cell5.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell5.SetTextAlignment(TextAlignment.LEFT);
                cell5.SetBorder(Border.NO_BORDER);

                // cell7 later holds table2, the asset details, across the full width. It has no
                // font of its own, so the nested table's cell settings decide the text style.
                Cell cell7 = new Cell(0, 4);
                cell7.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell7.SetTextAlignment(TextAlignment.LEFT);
                cell7.SetBorder(Border.NO_BORDER);


                // cell8 later holds table3, the name, nik, position and department block for both
                // signers. Horizontal centring positions that nested table within the page-wide
                // cell.
                Cell cell8 = new Cell(0, 4);
                cell8.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell8.SetHorizontalAlignment(HorizontalAlignment.CENTER);


                Cell cell9 = new Cell(0, 4);
                cell9.Add(new Paragraph(@" Setelah dilakukan pengecekan, perangkat tersebut dalam kondisi berfungsi serta dapat dipergunakan sebagaimana mestinya, sehingga karyawan bersangkutan menyetujui dan mengesahkan pernyataan dibawah ini:"));
                cell9.SetFont(font);
                cell9.SetFontSize(11f);
                cell9.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell9.SetTextAlignment(TextAlignment.LEFT);
                cell9.SetBorder(Border.NO_BORDER);

                Cell cell10 = new Cell(0, 4);
                cell10.Add(new Paragraph("SURAT PERNYATAAN"));
                cell10.SetFont(font);
                cell10.SetFontSize(11f);
                cell10.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell10.SetTextAlignment(TextAlignment.CENTER);
                cell10.SetBorder(Border.NO_BORDER);

                // The numbered statements use 10pt justified text, while the surrounding
                // paragraphs use 11pt left or centred text.
                Cell cell11 = new Cell(0, 4);
                cell11.Add(new Paragraph("1.Merawat (menjaga kebersihan, keutuhan & keamanan) perangkat inventaris tersebut dengan sebaik mungkin."));
                cell11.SetFont(font);
                cell11.SetFontSize(10f);
                cell11.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell11.SetTextAlignment(TextAlignment.JUSTIFIED);
                cell11.SetBorder(Border.NO_BORDER);

                Cell cell12 = new Cell(0, 4);
                cell12.Add(new Paragraph("2.Menanggung biaya perbaikan dan atau penggantian spare part maupun penggantian keseluruhan, apabila terjadi kerusakan atau kehilangan perangkat tersebut yang di akibatkan oleh pihak lain maupun kecerobohan atau ketidakhatian-hatian saya."));
                cell12.SetFont(font);
                cell12.SetFontSize(10f);
                cell12.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell12.SetTextAlignment(TextAlignment.JUSTIFIED);
                cell12.SetBorder(Border.NO_BORDER);

                Cell cell13 = new Cell(0, 4);
                cell13.Add(new Paragraph("3.Mengembalikan dan menyerahkan secara langsung perangkat tersebut kepada bagian IT dengan kondisi utuh dan masih dapat dipergunakan dengan semestinya baik pada saat saya putus hubungan kerja apapun alasannya, atau apabila menghendaki/dikehendaki agar saya mengembalikan perangkat tersebut."));
                cell13.SetFont(font);
                cell13.SetFontSize(10f);
                cell13.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell13.SetTextAlignment(TextAlignment.JUSTIFIED);
                cell13.SetBorder(Border.NO_BORDER);

                Cell cell14 = new Cell(0, 4);
                cell14.Add(new Paragraph("Demikian pernyataan ini saya tanda tangani sebagai bukti persetujuan dan perjanjian saya kepada pihak-pihak yang berwenang serta berkepentingan, khususnya berkaitan dengan perangkat inventaris yang telah saya terima dan saya pinjam dari PT.EXAMPLE CORP."));
                cell14.SetFont(font);
                cell14.SetFontSize(10f);
                cell14.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell14.SetTextAlignment(TextAlignment.LEFT);
                cell14.SetBorder(Border.NO_BORDER);
                #endregion

                #region Content Table 2
                // cell15 spans four rows and four columns and later holds table4, the signature
                // block. cell16 and cell17 have the same span and stay empty, adding space after
                // it.
                Cell cell15 = new Cell(4, 4);
                cell15.SetFontSize(10f);
                cell15.SetBorder(Border.NO_BORDER);


                Cell cell16 = new Cell(4, 4);
                cell16.SetFontSize(10f);
                cell16.SetBorder(Border.NO_BORDER);

                Cell cell17 = new Cell(4, 4);
                cell17.SetBorder(Border.NO_BORDER);

                //row1
                Cell cell18 = new Cell(0, 2);
                // In table4 each cell spans two of the four columns, so cells pair up per row: the
                // left side is the IT handover and the right side is the acceptance. Rows run
                // heading/date, position/heading, signature images, names, then niks.
                cell18.Add(new Paragraph("Diserahkan oleh, "));
                cell18.SetFont(font);
                cell18.SetFontSize(11f);
                cell18.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell18.SetTextAlignment(TextAlignment.LEFT);
                cell18.SetBorder(Border.NO_BORDER);

                Cell cell19 = new Cell(0, 2);
                // Uses the same unpadded date format as the opening sentence, shown right-aligned
                // beside the handover heading.
                if (model.handout_date == null)
                    cell19.Add(new Paragraph(""));
                else
                {
                    string hday = model.handout_date.Value.Day.ToString();
                    string hmonth = model.handout_date.Value.Month.ToString();
                    string hyear = model.handout_date.Value.Year.ToString();
                    string houtput = hday + "-" + AppConstant.MonthCode.DcMonth[hmonth] + "-" + hyear;

                    cell19.Add(new Paragraph(houtput));
                }

                cell19.SetFont(font);
                cell19.SetFontSize(11f);
                cell19.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell19.SetTextAlignment(TextAlignment.RIGHT);
                cell19.SetBorder(Border.NO_BORDER);

                Cell cell20 = new Cell(0, 2);
                // The IT signer's position comes from the employee lookup and is read only when
                // it_process_by is set, so a null lookup result is never touched.
                if (model.it_process_by == null)
                    cell20.Add(new Paragraph(""));
                else
                    cell20.Add(new Paragraph(employeeItProcess.Value.jabatan));

                cell20.SetFont(font);
                cell20.SetFontSize(11f);
                cell20.SetTextAlignment(TextAlignment.LEFT);
                cell20.SetBorder(Border.NO_BORDER);


                Cell cell21 = new Cell(0, 2);
                cell21.Add(new Paragraph("Menyatakan dan diterima oleh, "));
                cell21.SetFont(font);
                cell21.SetFontSize(11f);
                cell21.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell21.SetTextAlignment(TextAlignment.RIGHT);
                cell21.SetBorder(Border.NO_BORDER);

                // Each signature cell starts with an empty paragraph and adds the image only when
                // a path was found. ImageDataFactory throws if the file is missing, which ends in
                // the catch. The fixed 50pt height keeps this row the same size with or without an
                // image.
                Cell cell22 = new Cell(0, 2).Add(new Paragraph(""));
                if (signImagePath != string.Empty)
                    cell22.Add(new Image(ImageDataFactory.Create(signImagePath)).SetWidth(UnitValue.CreatePercentValue(45f)));
                cell22.SetFont(font);
                cell22.SetFontSize(11f);
                cell22.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell22.SetTextAlignment(TextAlignment.RIGHT);
                cell22.SetBorder(Border.NO_BORDER);
                cell22.SetHeight(50f);

                Cell cell23 = new Cell(0, 2).Add(new Paragraph(""));
                if (userSignImagePath != string.Empty)
                    cell23.Add(new Image(ImageDataFactory.Create(userSignImagePath)).SetWidth(UnitValue.CreatePercentValue(45f)));
                cell23.SetFont(font);
                cell23.SetFontSize(11f);
                cell23.SetTextAlignment(TextAlignment.LEFT);
                cell23.SetBorder(Border.NO_BORDER);
                cell23.SetHeight(50f);

                // The IT signer's printed name comes from model.it_process_name as posted. The
                // accepting user's name comes from the employee record instead.
                Cell cell24 = new Cell(0, 2);
                if (model.it_process_by == null)
                    cell24.Add(new Paragraph(""));
                else
                    cell24.Add(new Paragraph(model.it_process_name));
                cell24.SetFont(font);
                cell24.SetFontSize(11f);
                cell24.SetTextAlignment(TextAlignment.LEFT);
                cell24.SetBorder(Border.NO_BORDER);


                Cell cell25 = new Cell(0, 2);
                if (model.user_accept_by == null)
                    cell25.Add(new Paragraph(""));
                else
                    cell25.Add(new Paragraph(employeeUserAccept.Value.name));

                cell25.SetFont(font);
                cell25.SetFontSize(11f);
                cell25.SetTextAlignment(TextAlignment.RIGHT);
                cell25.SetBorder(Border.NO_BORDER);

                // Both nik cells always print the "Nik: " label; the number follows only when that
                // signer is set.
                Cell cell26 = new Cell(0, 2);
                if (model.it_process_by == null)
                    cell26.Add(new Paragraph("Nik: "));
                else
                    cell26.Add(new Paragraph("Nik: " + model.it_process_by));

                cell26.SetFont(font);
                cell26.SetFontSize(11f);
                cell26.SetTextAlignment(TextAlignment.LEFT);
                cell26.SetBorder(Border.NO_BORDER);
                cell26.SetHeight(50f);

                Cell cell27 = new Cell(0, 2);
                if (model.user_accept_by == null)
                    cell27.Add(new Paragraph("Nik: "));
                else
                    cell27.Add(new Paragraph("Nik: " + model.user_accept_by));
                cell27.SetFont(font);
                cell27.SetFontSize(11f);
                cell27.SetTextAlignment(TextAlignment.RIGHT);
                cell27.SetBorder(Border.NO_BORDER);
                cell27.SetHeight(50f);
                #endregion

                #region Content Table 3

                // table3 starts with two headings, each spanning three of its six columns, one
                // above each signer's triplets.
                Cell cell28 = new Cell(0, 3);
                cell28.Add(new Paragraph("Diserahkan oleh,"));
                cell28.SetFont(font);
                cell28.SetFontSize(9f);
                cell28.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell28.SetTextAlignment(TextAlignment.LEFT);
                cell28.SetBorder(Border.NO_BORDER);

                Cell cell29 = new Cell(0, 3);
                cell29.Add(new Paragraph("Diterima oleh,"));
                cell29.SetFont(font);
                cell29.SetFontSize(9f);
                cell29.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell29.SetTextAlignment(TextAlignment.LEFT);
                cell29.SetBorder(Border.NO_BORDER);


                // The following cells come in label, colon and value groups. The IT signer's group
                // fills columns one to three and the user's group fills four to six, for name,
                // nik, position and department in turn.
                Cell cell30 = new Cell();
                cell30.Add(new Paragraph("Nama"));
                cell30.SetFont(font);
                cell30.SetFontSize(9f);
                cell30.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell30.SetTextAlignment(TextAlignment.LEFT);
                cell30.SetBorder(Border.NO_BORDER);

                Cell cell31 = new Cell();
                cell31.Add(new Paragraph(":"));
                cell31.SetFont(font);
                cell31.SetFontSize(9f);
                cell31.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell31.SetTextAlignment(TextAlignment.LEFT);
                cell31.SetBorder(Border.NO_BORDER);

                Cell cell32 = new Cell();
                if (model.it_process_by == null)
                    cell32.Add(new Paragraph(""));
                else
                    cell32.Add(new Paragraph(model.it_process_name));
                cell32.SetFont(font);
                cell32.SetFontSize(9f);
                cell32.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell32.SetTextAlignment(TextAlignment.LEFT);
                cell32.SetBorder(Border.NO_BORDER);

                Cell cell33 = new Cell();
                cell33.Add(new Paragraph("Nama"));
                cell33.SetFont(font);
                cell33.SetFontSize(9f);
                cell33.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell33.SetTextAlignment(TextAlignment.LEFT);
                cell33.SetBorder(Border.NO_BORDER);

                Cell cell34 = new Cell();
                cell34.Add(new Paragraph(":"));
                cell34.SetFont(font);
                cell34.SetFontSize(9f);
                cell34.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell34.SetTextAlignment(TextAlignment.LEFT);
                cell34.SetBorder(Border.NO_BORDER);

                Cell cell35 = new Cell();
                if (model.user_accept_by == null)
                    cell35.Add(new Paragraph(""));
                else
                    cell35.Add(new Paragraph(employeeUserAccept.Value.name));
                cell35.SetFont(font);
                cell35.SetFontSize(9f);
                cell35.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell35.SetTextAlignment(TextAlignment.LEFT);
                cell35.SetBorder(Border.NO_BORDER);

                Cell cell36 = new Cell();
                cell36.Add(new Paragraph("Nik"));
                cell36.SetFont(font);
                cell36.SetFontSize(9f);
                cell36.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell36.SetTextAlignment(TextAlignment.LEFT);
                cell36.SetBorder(Border.NO_BORDER);

                Cell cell37 = new Cell();
                cell37.Add(new Paragraph(":"));
                cell37.SetFont(font);
                cell37.SetFontSize(9f);
                cell37.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell37.SetTextAlignment(TextAlignment.LEFT);
                cell37.SetBorder(Border.NO_BORDER);

                // The IT nik is printed straight from the model. The user's nik, two cells later,
                // is taken from the employee record.
                Cell cell38 = new Cell();
                if (model.it_process_by == null)
                    cell38.Add(new Paragraph(""));
                else
                    cell38.Add(new Paragraph(model.it_process_by));
                cell38.SetFont(font);
                cell38.SetFontSize(9f);
                cell38.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell38.SetTextAlignment(TextAlignment.LEFT);
                cell38.SetBorder(Border.NO_BORDER);

                Cell cell39 = new Cell();
                cell39.Add(new Paragraph("Nik"));
                cell39.SetFont(font);
                cell39.SetFontSize(9f);
                cell39.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell39.SetTextAlignment(TextAlignment.LEFT);
                cell39.SetBorder(Border.NO_BORDER);

                Cell cell40 = new Cell();
                cell40.Add(new Paragraph(":"));
                cell40.SetFont(font);
                cell40.SetFontSize(9f);
                cell40.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell40.SetTextAlignment(TextAlignment.LEFT);
                cell40.SetBorder(Border.NO_BORDER);

                Cell cell41 = new Cell();
                if (model.user_accept_by == null)
                    cell41.Add(new Paragraph(""));
                else
                    cell41.Add(new Paragraph(employeeUserAccept.Value.nik));

                cell41.SetFont(font);
                cell41.SetFontSize(9f);
                cell41.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell41.SetTextAlignment(TextAlignment.LEFT);
                cell41.SetBorder(Border.NO_BORDER);

                Cell cell42 = new Cell();
                cell42.Add(new Paragraph("Jabatan"));
                cell42.SetFont(font);
                cell42.SetFontSize(9f);
                cell42.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell42.SetTextAlignment(TextAlignment.LEFT);
                cell42.SetBorder(Border.NO_BORDER);

                Cell cell43 = new Cell();
                cell43.Add(new Paragraph(":"));
                cell43.SetFont(font);
                cell43.SetFontSize(11f);
                cell43.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell43.SetTextAlignment(TextAlignment.LEFT);
                cell43.SetBorder(Border.NO_BORDER);

                Cell cell44 = new Cell();
                if (model.it_process_by == null)
                    cell44.Add(new Paragraph(""));
                else
                    cell44.Add(new Paragraph(employeeItProcess.Value.jabatan));
                cell44.SetFont(font);
                cell44.SetFontSize(9f);
                cell44.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell44.SetTextAlignment(TextAlignment.LEFT);
                cell44.SetBorder(Border.NO_BORDER);

                Cell cell45 = new Cell();
                cell45.Add(new Paragraph("Jabatan"));
                cell45.SetFont(font);
                cell45.SetFontSize(9f);
                cell45.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell45.SetTextAlignment(TextAlignment.LEFT);
                cell45.SetBorder(Border.NO_BORDER);

                Cell cell46 = new Cell();
                cell46.Add(new Paragraph(":"));
                cell46.SetFont(font);
                cell46.SetFontSize(9f);
                cell46.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell46.SetTextAlignment(TextAlignment.LEFT);
                cell46.SetBorder(Border.NO_BORDER);

                Cell cell47 = new Cell();
                if (model.user_accept_by == null)
                    cell47.Add(new Paragraph(""));
                else
                    cell47.Add(new Paragraph(employeeUserAccept.Value.jabatan));
                cell47.SetFont(font);
                cell47.SetFontSize(9f);
                cell47.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell47.SetTextAlignment(TextAlignment.LEFT);
                cell47.SetBorder(Border.NO_BORDER);

                Cell cell48 = new Cell();
                cell48.Add(new Paragraph("Departemen"));
                cell48.SetFont(font);
                cell48.SetFontSize(9f);
                cell48.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell48.SetTextAlignment(TextAlignment.LEFT);
                cell48.SetBorder(Border.NO_BORDER);

                Cell cell49 = new Cell();
                cell49.Add(new Paragraph(":"));
                cell49.SetFont(font);
                cell49.SetFontSize(9f);
                cell49.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell49.SetTextAlignment(TextAlignment.LEFT);
                cell49.SetBorder(Border.NO_BORDER);

                // The IT side's department is fixed text whenever an IT signer is set. The user's
                // department comes from their employee record.
                Cell cell50 = new Cell();
                if (model.it_process_by == null)
                    cell50.Add(new Paragraph(""));
                else
                    cell50.Add(new Paragraph("INFORMATION TECHNOLOGY"));
                cell50.SetFont(font);
                cell50.SetFontSize(9f);
                cell50.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell50.SetTextAlignment(TextAlignment.LEFT);
                cell50.SetBorder(Border.NO_BORDER);

                Cell cell51 = new Cell();
                cell51.Add(new Paragraph("Departemen"));
                cell51.SetFont(font);
                cell51.SetFontSize(9f);
                cell51.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell51.SetTextAlignment(TextAlignment.LEFT);
                cell51.SetBorder(Border.NO_BORDER);

                Cell cell52 = new Cell();
                cell52.Add(new Paragraph(":"));
                cell52.SetFont(font);
                cell52.SetFontSize(9f);
                cell52.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell52.SetTextAlignment(TextAlignment.LEFT);
                cell52.SetBorder(Border.NO_BORDER);

                Cell cell53 = new Cell();
                if (model.user_accept_by == null)
                    cell53.Add(new Paragraph(""));
                else
                    cell53.Add(new Paragraph(employeeUserAccept.Value.departemen));
                cell53.SetFont(font);
                cell53.SetFontSize(9f);
                cell53.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell53.SetTextAlignment(TextAlignment.LEFT);
                cell53.SetBorder(Border.NO_BORDER);
                #endregion

                #region Content Table 4

                // table2 starts with a four-cell header row, followed by one data row for the
                // single asset on this handout.
                Cell cell54 = new Cell().Add(new Paragraph("No Aset"));
                cell54.SetFont(font);
                cell54.SetFontSize(11f);
                cell54.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell54.SetTextAlignment(TextAlignment.CENTER);

                Cell cell55 = new Cell().Add(new Paragraph("Jenis Aset"));
                cell55.SetFont(font);
                cell55.SetFontSize(11f);
                cell55.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell55.SetTextAlignment(TextAlignment.CENTER);

                Cell cell56 = new Cell().Add(new Paragraph("Nama Aset"));
                cell56.SetFont(font);
                cell56.SetFontSize(11f);
                cell56.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell56.SetTextAlignment(TextAlignment.CENTER);

                Cell cell57 = new Cell().Add(new Paragraph("Sn Aset"));
                cell57.SetFont(font);
                cell57.SetFontSize(11f);
                cell57.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell57.SetTextAlignment(TextAlignment.CENTER);

                Cell cell58 = new Cell();
                if (model.asset_code == null)
                    cell58.Add(new Paragraph(""));
                else
                    cell58.Add(new Paragraph(model.asset_code));
                cell58.SetFont(font);
                cell58.SetFontSize(11f);
                cell58.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell58.SetTextAlignment(TextAlignment.CENTER);

                Cell cell59 = new Cell();
                if (model.type_name == null)
                    cell59.Add(new Paragraph(""));
                else
                    cell59.Add(new Paragraph(model.type_name));

                cell59.SetFont(font);
                cell59.SetFontSize(11f);
                cell59.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell59.SetTextAlignment(TextAlignment.CENTER);

                Cell cell60 = new Cell();
                if(model.asset_name == null)
                    cell60.Add(new Paragraph(""));
                else
                    cell60.Add(new Paragraph(model.asset_name));
                cell60.SetFont(font);
                cell60.SetFontSize(11f);
                cell60.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell60.SetTextAlignment(TextAlignment.CENTER);

                // This last data cell holds both a label paragraph and the specification text,
                // placed under the fourth header column.
                Cell cell61 = new Cell().Add(new Paragraph("Spesifikasi"));
                if (model.asset_spec == null)
                    cell61.Add(new Paragraph(""));
                else
                    cell61.Add(new Paragraph(model.asset_spec));
                cell61.SetFont(font);
                cell61.SetFontSize(11f);
                cell61.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell61.SetTextAlignment(TextAlignment.CENTER);

                // The note cell spans three rows and all four columns beneath the asset row. It
                // shows the IT remark after "Note: " or just the label when there is no remark.
                Cell cell62 = new Cell(3, 4);
                if (model.it_process_remark == null)
                    cell62.Add(new Paragraph("Note: "));
                else
                    cell62.Add(new Paragraph("Note: " + model.it_process_remark));
                cell62.SetFont(font);
                cell62.SetFontSize(11f);
                cell62.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                cell62.SetTextAlignment(TextAlignment.LEFT);
                #endregion

                // Cells are placed left to right and wrap by column count, so this order defines
                // the layout. Ten two-column cells make five rows of two.
                table4.AddCell(cell18); table4.AddCell(cell19); table4.AddCell(cell20); table4.AddCell(cell21);
                table4.AddCell(cell22); table4.AddCell(cell23); table4.AddCell(cell24); table4.AddCell(cell25);
                table4.AddCell(cell26); table4.AddCell(cell27);

                cell15.Add(table4);

                // Two three-column headings, then twenty-four single cells, give five rows in all:
                // the heading row plus four rows of two triplets.
                table3.AddCell(cell28); table3.AddCell(cell29); table3.AddCell(cell30); table3.AddCell(cell31);
                table3.AddCell(cell32); table3.AddCell(cell33); table3.AddCell(cell34); table3.AddCell(cell35);
                table3.AddCell(cell36); table3.AddCell(cell37); table3.AddCell(cell38); table3.AddCell(cell39);
                table3.AddCell(cell40); table3.AddCell(cell41); table3.AddCell(cell42); table3.AddCell(cell43);
                table3.AddCell(cell44); table3.AddCell(cell45); table3.AddCell(cell46); table3.AddCell(cell47);
                table3.AddCell(cell48); table3.AddCell(cell49); table3.AddCell(cell50); table3.AddCell(cell51);
                table3.AddCell(cell52); table3.AddCell(cell53);

                cell8.Add(table3);

                // The header row, the data row, then the full-width note, matching the column
                // count of four.
                table2.AddCell(cell54); table2.AddCell(cell55); table2.AddCell(cell56); table2.AddCell(cell57);
                table2.AddCell(cell58); table2.AddCell(cell59); table2.AddCell(cell60); table2.AddCell(cell61);
                table2.AddCell(cell62);

                cell7.Add(table2);

                // The cells fill the page table in reading order: header block, title, opening
                // sentence, asset table, signer details, statement paragraphs, signature block and
                // two empty spacers.
                table1.AddCell(cell1); table1.AddCell(cell2); table1.AddCell(cell3); table1.AddCell(cell4);
                table1.AddCell(cell5); table1.AddCell(cell7); table1.AddCell(cell8);
                table1.AddCell(cell9); table1.AddCell(cell10); table1.AddCell(cell11); table1.AddCell(cell12);
                table1.AddCell(cell13); table1.AddCell(cell14); table1.AddCell(cell15); table1.AddCell(cell16);
                table1.AddCell(cell17);

                // Adding table1 lays out and writes the whole nested structure. Every inner table
                // is filled before this call, so all content is in place when layout happens.
                doc.Add(table1);

                #endregion



                #region Closing PDF Content
                // Closing completes the PDF on disk. Reading the file before this point would see
                // an unfinished document.
                doc.Close();
                #endregion

                #region Definisikan Return to Client

                // The file is read back only after Close, so the bytes and MIME type come from the
                // finished PDF.
                byte[] fileBytes = System.IO.File.ReadAllBytes(pdfPath);
                var mimeType = MimeMapping.GetMimeMapping(pdfPath);
                ContentDisposition cd = new ContentDisposition
                {
                    FileName = System.IO.Path.GetFileName(pdfPath),
                    Inline = true
                };
                // Names the PDF file for inline display in a header on this response, though the
                // response body is the JSON result below.
                Response.AppendHeader("Content-Disposition", cd.ToString());

                // Returns the virtual path, for example
                // "~/Content/Doc/ITSM/HR/R01/SERAH_TERIMAA1_555.pdf", for the client to fetch. The
                // success message includes the handout number.
                results.Value = string.Format(pdfMaster, dirPath);
                results.StatusCode = (int)AppRespondCode.STATUS_OK;
                results.StatusMessage = string.Format(AppMessage.AMS_GENERATE_HANDOUT_SUCCESS, model.handout_number);
                #endregion
            }
            catch (Exception ex)
            {
                // Reports the innermost error only when there are two levels of inner exceptions,
                // using its full ToString text. Otherwise it reports the outer exception's
                // Message. With an outer and a single inner exception, only the outer Message is
                // used.
                string message = ex.InnerException?.InnerException == null ? ex.Message : ex.InnerException.InnerException.ToString();
                results.StatusCode = (int)AppRespondCode.STATUS_INTERNAL_ERROR;
                results.StatusMessage = string.Format(AppMessage.AMS_GENERATE_HANDOUT_FAIL, model.handout_number, message);
            }


            #endregion

            return new JsonResult
            {
                Data = results,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = Int32.MaxValue
            };
        }
        /// <summary>
        /// Tells whether a physical path resolves inside the document root folder. Both Update and
        /// GenerateHandoutForm call it before writing any file.
        /// </summary>
        private bool IsUnderDocRoot(string physicalPath)
        {
            // GetFullPath resolves "." and ".." segments, so the comparison uses the final
            // location and not the text as written.
            string root = System.IO.Path.GetFullPath(Server.MapPath("~/Content/Doc/ITSM/"));
            // Ending the root with exactly one separator stops a sibling folder such as
            // "...\ITSM2" from passing the prefix test. It also means the root folder itself,
            // written without a trailing separator, is not accepted.
            root = root.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(physicalPath);
            // The comparison ignores case. For example, with root "C:\app\Content\Doc\ITSM\", the
            // path "C:\app\Content\Doc\ITSM\..\x" resolves to "C:\app\Content\Doc\x" and returns
            // false.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A table renderer that draws a given image over the cell in the fourth row and second
        /// column, on top of the table's own content.
        /// </summary>
        private class OverlappingImageTableRenderer : TableRenderer
        {
            private ImageData image;

            public OverlappingImageTableRenderer(Table modelElement, ImageData img)
                : base(modelElement)
            {
                this.image = img;
            }

            public override void DrawChildren(DrawContext drawContext)
            {
                // The target cell's box is read from the laid-out rows before drawing. The index
                // is zero-based, so [3][1] means the fourth row, second column.
                Rectangle bBox = rows[3][1].GetOccupiedAreaBBox();
                base.DrawChildren(drawContext);
                // AddImageAt positions the image by its bottom-left corner. Subtracting the image
                // height from the cell top aligns the image's top with the cell's top, 10pt in
                // from the cell's left edge.
                drawContext.GetCanvas().AddImageAt(image, bBox.GetLeft() + 10, bBox.GetTop() - image.GetHeight(), false);
            }

            /// <summary>
            /// iText asks this method for a renderer whenever the table is laid out again or split
            /// across pages. Returning a new instance with the same image keeps the overlay on
            /// every part.
            /// </summary>
            public override IRenderer GetNextRenderer()
            {
                return new OverlappingImageTableRenderer((Table)modelElement, image);
            }
        }
    }
}
