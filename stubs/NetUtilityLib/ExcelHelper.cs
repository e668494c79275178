// Stand-in for NetUtilityLib's ExcelHelper (NuGet here does not serve it), written from its callers:
// reads a sheet of an .xls or .xlsx file through NPOI into a DataTable of strings.
using System;
using System.Data;
using System.IO;
using NPOI.SS.UserModel;

namespace NetUtilityLib
{
    public class ExcelHelper
    {
        private string fileName;

        public ExcelHelper(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// The named sheet (the first one when sheetName is null) as a table: every row, the first one included,
        /// is a data row, with as many columns as the widest row. Null when the file cannot be read.
        /// </summary>
        public DataTable ExcelToDataTable(string sheetName)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook workbook = WorkbookFactory.Create(fs);
                    ISheet sheet = sheetName == null ? workbook.GetSheetAt(0) : workbook.GetSheet(sheetName);
                    if (sheet == null) return null;
                    DataTable dt = new DataTable();
                    int cols = 0;
                    for (int i = 0; i <= sheet.LastRowNum; i++)
                    {
                        IRow row = sheet.GetRow(i);
                        if (row != null && row.LastCellNum > cols) cols = row.LastCellNum;
                    }
                    for (int j = 0; j < cols; j++) dt.Columns.Add("Column" + j);
                    DataFormatter formatter = new DataFormatter();
                    for (int i = 0; i <= sheet.LastRowNum; i++)
                    {
                        IRow row = sheet.GetRow(i);
                        DataRow dr = dt.NewRow();
                        for (int j = 0; j < cols; j++)
                        {
                            ICell cell = row == null ? null : row.GetCell(j);
                            dr[j] = cell == null ? "" : formatter.FormatCellValue(cell);
                        }
                        dt.Rows.Add(dr);
                    }
                    return dt;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
