using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Pdf;
using garderen.Droid.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Helpers
{
    /// <summary>
    /// Exports a recording to PDF: A4 landscape pages, each with the patient and recording table on
    /// top, SECONDS_FOR_PAGE seconds of the trace below and the page number at the bottom. More than
    /// MAX_LEADS_FOR_PAGE leads take two pages for each time slice. The medical reports, when asked
    /// for, fill one more page.
    /// </summary>
    public class EcgPdfHelper : EcgExportHelper
    {
        public event EventHandler<ProgressEventArgs> OnExportPage;

        // A4 landscape in points (1/72 inch).
        private const int PAGE_WIDTH = 842;
        private const int PAGE_HEIGHT = 595;
        private const int MARGIN = 20;
        private const float POINTS_PER_MM = 72 / 25.4f;
        private const int SECONDS_FOR_PAGE = 10;
        private const int MAX_LEADS_FOR_PAGE = 6;
        private const float LINE_HEIGHT = 12;
        private const int CELL_PADDING = 4;

        private readonly EcgDrawingHelper mDrawingHelper = new EcgDrawingHelper();
        private readonly Paint mTextPaint = new Paint
        {
            Color = Color.Black,
            TextSize = 9,
            AntiAlias = true
        };
        private readonly Paint mBorderPaint = new Paint
        {
            Color = Color.Black,
            StrokeWidth = 1
        };

        public EcgPdfHelper(Context context, Domain.Measurement measurement, Domain.EcgData ecgData, Domain.EcgSettings ecgSettings, bool includeMedicalReport, int bpm)
            : base(context, measurement, ecgData, ecgSettings, includeMedicalReport, bpm)
        {
            Logger.Info("Enter");
            mBorderPaint.SetStyle(Paint.Style.Stroke);
        }

        /// <summary>
        /// Writes the file, then shows the outcome: on success the file goes to the downloads, on
        /// failure the partial file is deleted.
        /// </summary>
        public async Task DoExport(string path)
        {
            Logger.Info("Enter - Path: {0}", path);

            var result = false;
            try
            {
                await Export(path);
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "PDF export failed");
            }

            ManageResult(mContext as Activity, result, path);
        }

        /// <summary>
        /// Draws the pages on the calling thread (the export service's worker) and raises
        /// OnExportPage after each finished page.
        /// </summary>
        public override Task Export(string path)
        {
            var splitLeads = mEcgData.NumberOfSignals > MAX_LEADS_FOR_PAGE;
            var leadsForPage = splitLeads ? (mEcgData.NumberOfSignals + 1) / 2 : mEcgData.NumberOfSignals;

            // The first slice gives the width of a page of trace, which the page count is based on.
            mDrawingHelper.EcgSettings = mEcgSettings;
            mDrawingHelper.EcgMetaData = mEcgData.Clone();
            mDrawingHelper.InitForPdf(0, SECONDS_FOR_PAGE, 0, leadsForPage);
            mDrawingHelper.EcgMetaData = mEcgData.Clone();
            var ecgPages = mDrawingHelper.CalculateTotalPages(mDrawingHelper.ViewWidth, splitLeads);
            var totalPages = ecgPages + (mIncludeMedicalReport ? 1 : 0);

            var document = new PdfDocument();
            for (int i = 0; i < totalPages; i++)
            {
                var page = document.StartPage(new PdfDocument.PageInfo.Builder(PAGE_WIDTH, PAGE_HEIGHT, i + 1).Create());
                var top = DrawRow(page.Canvas, GetPatientCells(), MARGIN);
                if (i < ecgPages)
                {
                    DrawEcg(page.Canvas, splitLeads ? i / 2 : i, splitLeads ? i % 2 * leadsForPage : 0, leadsForPage, top + LINE_HEIGHT);
                }
                else
                {
                    DrawMedicalReports(page.Canvas, top + LINE_HEIGHT);
                }
                page.Canvas.DrawText($"{mContext.GetString(Resource.String.page)} {i + 1} {mContext.GetString(Resource.String.of)} {totalPages}",
                    MARGIN, PAGE_HEIGHT - MARGIN / 2, mTextPaint);
                document.FinishPage(page);

                OnExportPage?.Invoke(this, new ProgressEventArgs(i + 1, totalPages));
            }

            using (var stream = File.Create(path))
            {
                document.WriteTo(stream);
            }
            document.Close();

            OnExportCompleted(EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Draws one time slice of a group of leads, from a fresh copy of the data, at its true size
        /// (the drawing helper draws 10 px per mm at zoom 1) unless that does not fit.
        /// </summary>
        private void DrawEcg(Canvas canvas, int timePage, int startLead, int leadsForPage, float top)
        {
            mDrawingHelper.EcgMetaData = mEcgData.Clone();
            mDrawingHelper.InitForPdf(timePage, SECONDS_FOR_PAGE, startLead, Math.Min(startLead + leadsForPage, mEcgData.NumberOfSignals));

            var bitmap = Bitmap.CreateBitmap(mDrawingHelper.ViewWidth, mDrawingHelper.ViewHeight, Bitmap.Config.Rgb565);
            mDrawingHelper.DrawForPdf(new Canvas(bitmap), startLead);

            var scale = Math.Min(POINTS_PER_MM / (float)(10 * mEcgSettings.Zoom),
                Math.Min((PAGE_WIDTH - 2f * MARGIN) / bitmap.Width, (PAGE_HEIGHT - MARGIN - LINE_HEIGHT - top) / bitmap.Height));
            canvas.DrawBitmap(bitmap, new Rect(0, 0, bitmap.Width, bitmap.Height),
                new Rect(MARGIN, (int)top, MARGIN + (int)(bitmap.Width * scale), (int)(top + bitmap.Height * scale)), null);
            bitmap.Recycle();
        }

        private void DrawMedicalReports(Canvas canvas, float top)
        {
            top = DrawRow(canvas, new[] { Cell(PAGE_WIDTH - 2 * MARGIN, mContext.GetString(Resource.String.medical_report)) }, top);
            foreach (var report in mMeasurement.MedicalReports.OrderByDescending(r => r.Date))
            {
                top = DrawRow(canvas, new[]
                {
                    Cell(160, report.Date.ToString("dd/MM/yyyy"), $"{report.Doctor?.FirstName} {report.Doctor?.LastName}"),
                    Cell(PAGE_WIDTH - 2 * MARGIN - 160, (report.Notes ?? "").Split('\n'))
                }, top);
            }
        }

        private IList<CellInfo> GetPatientCells()
        {
            var patient = mMeasurement.Patient;
            return new[]
            {
                Cell(250, mContext.GetString(Resource.String.patient), $"{patient?.FirstName} {patient?.LastName}", patient?.TaxCode),
                Cell(120, mContext.GetString(Resource.String.birth_date), patient?.BirthDate.ToString("dd/MM/yyyy")),
                Cell(180, mContext.GetString(Resource.String.date), mMeasurement.Date.ToString("dd/MM/yyyy HH:mm:ss"), $"{mBpm} bpm"),
                Cell(PAGE_WIDTH - 2 * MARGIN - 550, $"{mEcgSettings.MmSec} mm/s", $"{mEcgSettings.MmPerMVolt} mm/mV",
                    mEcgSettings.FilterEnable ? $"{mContext.GetString(Resource.String.ecg_filter)} {mEcgSettings.Filter} Hz" : null)
            };
        }

        private static CellInfo Cell(float width, params string[] lines)
        {
            return new CellInfo
            {
                InfoArray = lines,
                ArrayWidth = width,
                PaddingLeft = CELL_PADDING,
                PaddingTop = CELL_PADDING,
                PaddingBottom = CELL_PADDING
            };
        }

        /// <summary>
        /// Draws a row of bordered cells from the left margin, all as high as the tallest; returns
        /// the row's bottom.
        /// </summary>
        private float DrawRow(Canvas canvas, IList<CellInfo> cells, float top)
        {
            var height = cells.Max(c => c.PaddingTop + c.InfoArray.Length * LINE_HEIGHT + c.PaddingBottom);
            float left = MARGIN;
            foreach (var cell in cells)
            {
                canvas.DrawRect(left, top, left + cell.ArrayWidth, top + height, mBorderPaint);
                for (int i = 0; i < cell.InfoArray.Length; i++)
                {
                    canvas.DrawText(cell.InfoArray[i] ?? "", left + cell.PaddingLeft, top + cell.PaddingTop + (i + 1) * LINE_HEIGHT - 3, mTextPaint);
                }
                left += cell.ArrayWidth;
            }

            return top + height;
        }
    }
}
