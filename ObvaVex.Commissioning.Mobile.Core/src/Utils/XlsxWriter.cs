using System.IO;
using NPOI.XSSF.UserModel;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    #nullable enable
    /// <summary>
    /// Utility class wich creates xlsx files
    /// </summary>
    public static class XlsxWriter
    {
        #nullable disable
        /// <summary>
        /// Creates an xlsx file in a specific path, from an array
        /// </summary>
        /// <param name="values"></param>
        /// <param name="filePath"></param>
        public static void WriteEntries(string[][] values, string filePath)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet1 = workbook.CreateSheet();

            for (int row = 0; row < values.Length; row++)
            {
                NPOI.SS.UserModel.IRow rowInSheet = sheet1.CreateRow(row);
                for (int col = 0; col < values[row].Length; col++)
                {
                    rowInSheet.CreateCell(col).SetCellValue(values[row][col]);
                }
            }

            using (var fs = new FileStream(filePath, FileMode.Create))
            {
                workbook.Write(fs);
            }
        }
    }
}
