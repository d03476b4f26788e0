/*
 * Implements IExcelTechnology with NPOI for Excel 97/2003 .xls workbooks. open reads the template
 * through a read-only stream into an HSSFWorkbook. openWorkSheetByIndex sets the current sheet and
 * records its index for date styling. The Paste methods turn 1-based row numbers into NPOI's
 * zero-based rows and create rows and cells only when missing. close writes the workbook to a new
 * file and then closes both streams; MainWindow calls EvaluateAll before close so computed formula
 * results are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.SS.Formula.Eval;
using NPOI.SS.UserModel;

namespace pages.Kulso.PTRExport
{
    public class NPOIBase : pages.Kulso.PTRExport.IExcelTechnology
    {
        private bool IsErrorP = false;
        private string ErrorMessageP = "";
        private FileStream fs;
        private HSSFWorkbook Workbook;
        private ISheet sheet;
        private string AktSheet;
        /// <summary>
        /// Holds keys of the form sheet_column, such as 0_3, for the columns that already received
        /// a date style; the list is created on first use.
        /// </summary>
        private List<string> DateCells;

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
                return Workbook != null;
            }
        }

        public void open(string FromFile)
        {
            // This is a substring test rather than an extension test: a.xls.bak passes, while
            // a.xlsx or any name containing .xlsx is rejected.
            if(!FromFile.Contains(".xls") || FromFile.Contains(".xlsx")) {
                IsErrorP = true;
                ErrorMessageP = "Nyitás: A megadott fájl nem .xls (Excel 97/2003) formátumú!\r";
                throw new System.Exception(ErrorMessageP);
            }

            // The template stream is opened read-only and stays open until close, which writes the
            // result to a separate file.
            this.fs = new FileStream(FromFile, FileMode.Open, FileAccess.Read);
            this.Workbook = new HSSFWorkbook(fs, true);
        }

        public void close(string ToFile) {
            // Uses the same substring test as open.
            if (!ToFile.Contains(".xls") || ToFile.Contains(".xlsx")) {
                IsErrorP = true;
                ErrorMessageP = "Zárás: A megadott fájl nem .xls (Excel 97/2003) formátumú!\r";
                throw new System.Exception(ErrorMessageP);
            }

            // FileMode.Create overwrites an existing destination; the template stream opened in
            // open is closed only here, after the write.
            FileStream file = new FileStream(ToFile, FileMode.Create);
            Workbook.Write(file);
            file.Close();
            fs.Close();
        }

        public void openWorkSheetByName(string wsname)
        {
            for (int i = 0; i < this.Workbook.NumberOfSheets; i++)
            {
                if (this.Workbook.GetSheetName(i).Equals(wsname))
                {
                    this.openWorkSheetByIndex(i);
                    break;
                }
            }
        }

        public void openWorkSheetByIndex(int idx)
        {
            // The index is kept as text to build the DateCells key used by PasteDate.
            AktSheet = idx.ToString();
            sheet = this.Workbook.GetSheetAt(idx);
        }

        public void closeWorkSheet()
        {
            sheet = null;
        }

        public void prepareRow(int row)
        {
            // Row numbers are 1-based here, so row 1 becomes NPOI row 0; callers create a row only
            // when GetRow returns null.
            sheet.CreateRow(row - 1);
        }

        public void PasteText(int row, int col, string val)
        {
            // An existing row and cell are reused, so the template's style on that cell stays;
            // only missing ones are created.
            if(sheet.GetRow(row - 1) == null) {
                prepareRow(row);
            }
            if(sheet.GetRow(row - 1).GetCell(col) == null) {
                sheet.GetRow(row - 1).CreateCell(col, CellType.String);
            }
            sheet.GetRow(row - 1).GetCell(col).SetCellValue(val);
        }

        public void PasteDate(int row, int col, DateTime val)
        {
            if (this.DateCells == null)
            {
                this.DateCells = new List<string>();
            }

            // Each sheet and column pair gets a date style only once, so repeated dates do not
            // create a new cell style every time.
            if (!this.DateCells.Contains(AktSheet + "_" + col.ToString()))
            {
                this.DateCells.Add(AktSheet + "_" + col.ToString());
                ICellStyle style = this.Workbook.CreateCellStyle();
                // set the date format
                style.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy");
                // The style is applied as the column's default once per sheet and column.
                this.sheet.SetDefaultColumnStyle(col, style);
            }

            if (this.sheet.GetRow(row - 1) == null)
            {
                this.prepareRow(row);
            }

            if (this.sheet.GetRow(row - 1).GetCell(col) == null)
            {
                this.sheet.GetRow(row - 1).CreateCell(col);
            }
                
            ICell cell = this.sheet.GetRow(row - 1).GetCell(col);

            cell.SetCellValue(val);
        }

        public void PasteNumber(int row, int col, int val)
        {
            if (sheet.GetRow(row - 1) == null)
            {
                prepareRow(row);
            }
            if (sheet.GetRow(row - 1).GetCell(col) == null)
            {
                sheet.GetRow(row - 1).CreateCell(col, CellType.Numeric);
            }
            sheet.GetRow(row - 1).GetCell(col).SetCellValue(val);
        }
        public void PasteNumber(int row, int col, double val)
        {
            if (sheet.GetRow(row - 1) == null)
            {
                prepareRow(row);
            }
            if (sheet.GetRow(row - 1).GetCell(col) == null)
            {
                sheet.GetRow(row - 1).CreateCell(col, CellType.Numeric);
            }
            sheet.GetRow(row - 1).GetCell(col).SetCellValue(val);
        }

        /// <summary>
        /// This overload, like PasteFormula, replaces any cell that is already there.
        /// </summary>
        public void PasteNumber(int row, int col, decimal val)
        {
            if (sheet.GetRow(row - 1) == null)
            {
                prepareRow(row);
            }
            // The decimal is stored as a double.
            sheet.GetRow(row - 1).CreateCell(col, CellType.Numeric);
            sheet.GetRow(row - 1).GetCell(col).SetCellValue((double)val);
        }

        public string getColumnNameByIndex(int idx) {
            return IExcelTechnologyConsts.XlsxColumns[idx];
        }

        public void PasteFormula(int row, int col, string formulastr)
        {
            if (sheet.GetRow(row - 1) == null)
            {
                prepareRow(row);
            }
            sheet.GetRow(row - 1).CreateCell(col, CellType.Formula);
            ICell cell = sheet.GetRow(row - 1).GetCell(col);
            cell.SetCellFormula(formulastr);
        }

        public string getCell(int row, int col)
        {
            string retval = string.Empty;

            try
            {
                // A missing row or cell throws here, as does a read the cell's type rejects; the
                // exception is swallowed and the empty string is returned.
                retval = sheet.GetRow(row - 1).GetCell(col).StringCellValue;
            }
            catch (Exception ex)
            { } //Cell with error

            return retval;
        }

        public string getCellAsDateString(int row, int col)
        {
            string retval = string.Empty;

            try
            {
                // The date is formatted with dots as year, month and day; any failure leaves the
                // empty string.
                retval = String.Format("{0:yyyy.MM.dd}", sheet.GetRow(row - 1).GetCell(col).DateCellValue);
            }
            catch (Exception ex)
            { } //Cell with error

            return retval;
        }

        public bool isFormulaCell(int row, int col)
        {
            bool retval = false;

            try
            {
                // A missing row or cell counts as not a formula cell.
                retval = !string.IsNullOrEmpty(sheet.GetRow(row - 1).GetCell(col).CellFormula);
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
                retval = sheet.GetRow(row - 1).GetCell(col).CellFormula;
            }
            catch (Exception ex)
            { } //Cell with error

            return retval;
        }

        public void EvaluateAll()
        {
            // Computes and caches the result of every formula cell in the whole workbook, not just
            // the current sheet.
            HSSFFormulaEvaluator.EvaluateAllFormulaCells(Workbook);
        }
    }
}
