using iTextSharp.text;
using iTextSharp.text.pdf;

namespace TempManage.Builder
{
    /// <summary>
    /// iTextSharp 4 的字段位置与合并: GetFieldPositions 每个控件 5 个数 [page, llx, lly, urx, ury]; PdfCopy 逐页复制
    /// </summary>
    public static class PdfExtensions
    {
        public static int Page(this float[] positions)
        {
            return (int)positions[0];
        }

        public static Rectangle Position(this float[] positions)
        {
            return new Rectangle(positions[1], positions[2], positions[3], positions[4]);
        }

        public static void AddDocument(this PdfCopy copy, PdfReader reader)
        {
            //页面已扁平化; 保留 AcroForm 时 PdfCopy 会引用一个未写出的表单对象
            reader.Catalog.Remove(PdfName.Acroform);
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                copy.AddPage(copy.GetImportedPage(reader, i));
            }
        }
    }
}
