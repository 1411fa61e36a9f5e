// Stand-in for OxyPlot.Wpf's PngExporter (OxyPlot.Wpf is not served): the members TempManage calls,
// drawing through OxyPlot.SkiaSharp's PngExporter (text shaping off, so no HarfBuzz native is needed).
using System.IO;

namespace OxyPlot.Wpf
{
    public class PngExporter
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public void ExportToFile(IPlotModel model, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                new OxyPlot.SkiaSharp.PngExporter { Width = Width, Height = Height, UseTextShaping = false }.Export(model, stream);
            }
        }
    }
}
