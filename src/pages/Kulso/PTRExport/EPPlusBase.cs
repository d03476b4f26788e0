/*
 * Implements IExcelTechnology on top of EPPlus. open loads the template into an ExcelPackage, and
 * the worksheet methods pick the current worksheet held in ws. The Paste and get methods address
 * cells in A1 form, built from the column table and the row number. close saves the package to a
 * different file. Sheet indexes passed in are zero-based and shifted by one for the worksheet
 * collection.
 */
using System;
using System.Linq;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using pages.Kulso.PTRExport;

namespace pages.Kulso.PTRExport
{
    public class EPPlusBase : IExcelTechnology
    {
        private bool IsErrorP = false;
        private string ErrorMessageP = "";
        private ExcelPackage pck;
        private ExcelWorksheet ws;

        public bool IsError
        {
            get
            {
                return IsErrorP;
            }
        }
        public string GetErrorMessage
        {
            get
            {
                return ErrorMessageP;
            }
        }
        public bool IsOpened
        {
            get
            {
                return pck != null;
            }
        }

        public void open(string FromFile)
        {
            FileInfo existingFile = new FileInfo(FromFile);
            try
            {
                // An IOException, for example when the template is locked, sets IsError and is
                // rethrown as a plain Exception carrying the Hungarian message.
                pck = new ExcelPackage(existingFile);
            }
            catch (System.IO.IOException ex)
            {
                IsErrorP = true;
                ErrorMessageP = "Hiba a sablon nyitásakor, valószínűleg meg van nyitva.";
                throw new System.Exception(ErrorMessageP);
            }
        }

        public void close(string ToFile)
        {
            try
            {
                // SaveAs writes to the destination and leaves the template file untouched; an
                // InvalidOperationException is reported the same way as in open.
                pck.SaveAs(new FileInfo(ToFile));
            }
            catch (System.InvalidOperationException ex)
            {
                IsErrorP = true;
                ErrorMessageP = "Nem sikerült lementeni a fájlt, valószínűleg nyitva van";
                throw new System.Exception(ErrorMessageP);
            }
        }

        public void openWorkSheetByName(string wsname)
        {
            // The loop index i is zero-based and the collection is read at i + 1, so passing i on
            // keeps both lookup methods zero-based. If no name matches, the current worksheet
            // stays as it was.
            for (int i = 0; i < pck.Workbook.Worksheets.Count; i++)
            {
                if (pck.Workbook.Worksheets[i + 1].Name.Equals(wsname))
                {
                    this.openWorkSheetByIndex(i);
                    break;
                }
            }
        }

        public void openWorkSheetByIndex(int idx)
        {
            ws = pck.Workbook.Worksheets[idx + 1];
        }

        public void closeWorkSheet()
        {
            ws = null;
            GC.Collect();
        }

        public void prepareRow(int row)
        {
        }

        public void PasteText(int row, int col, string val)
        {
            // The address is the column name followed by the row, so a column name C and row 5
            // give C5; the row is used 1-based, exactly as given.
            ws.Cells[getColumnNameByIndex(col) + row.ToString()].Value = val;
        }

        public void PasteDate(int row, int col, DateTime val)
        {
            ws.Cells[getColumnNameByIndex(col) + row.ToString()].Style.Numberformat.Format = "yyyy.mm.dd";
            ws.Cells[getColumnNameByIndex(col) + row.ToString()].Value = val;
        }

        public void PasteNumber(int row, int col, int val)
        {
            ws.Cells[getColumnNameByIndex(col) + row.ToString()].Value = val;
        }
        public void PasteNumber(int row, int col, double val)
        {
            ws.Cells[getColumnNameByIndex(col) + row.ToString()].Value = val;
        }

        public void PasteNumber(int row, int col, decimal val)
        {
            // The decimal is stored as a double.
            ws.Cells[getColumnNameByIndex(col) + row.ToString()].Value = (double)val;
        }

        public string getColumnNameByIndex(int idx)
        {
            return IExcelTechnologyConsts.XlsxColumns[idx];
        }

        public void PasteFormula(int row, int col, string formulastr)
        {
            ws.Cells[getColumnNameByIndex(col) + row.ToString()].Formula = formulastr;
        }

        public string getCell(int row, int col)
        {
            // An empty cell gives an empty string; any other value is returned through its
            // ToString.
            return ws.Cells[getColumnNameByIndex(col) + row.ToString()].Value != null ? ws.Cells[getColumnNameByIndex(col) + row.ToString()].Value.ToString() : string.Empty;
        }

        public string getCellAsDateString(int row, int col)
        {
            string retval = this.getCell(row, col);
            if (!(string.IsNullOrEmpty(retval) || retval.Contains('.')))
            {
                retval = DateTime.FromOADate(Convert.ToDouble(retval)).ToString("yyyy.MM.dd");
            }
            return retval;
        }

        public bool isFormulaCell(int row, int col)
        {
            bool retval = false;

            try
            {
                // Any exception while reading the formula counts as not a formula cell.
                retval = !string.IsNullOrEmpty(getCellFormula(row, col));
            }
            catch (Exception ex)
            { } //Cell with error

            return retval;
        }

        public string getCellFormula(int row, int col)
        {
            string retval = string.Empty;

            try
            {
                retval = ws.Cells[getColumnNameByIndex(col) + row.ToString()].Formula;
            }
            catch (Exception ex)
            { } //Cell with error

            return retval;
        }

        public void EvaluateAll()
        {
        }
    }
}
