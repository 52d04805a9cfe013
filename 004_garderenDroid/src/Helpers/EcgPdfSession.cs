/*
 * Static slots sharing one drawing helper and one PDF helper; ClearHelpersInstance nulls both, and
 * no instance can be created.
 */
namespace garderen.Droid.Helpers
{
    public class EcgPdfSession
    {
        private EcgPdfSession()
        {

        }

        public static EcgDrawingHelper DrawingHelper { get; set; }

        public static EcgPdfHelper PdfHelper { get; set; }

        public static void ClearHelpersInstance()
        {
            DrawingHelper = null;
            PdfHelper = null;
        }
    }
}
