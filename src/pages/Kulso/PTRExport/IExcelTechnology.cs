/*
 * Declares the operations the filler needs from an Excel backend, so the EPPlus and NPOI classes
 * can be swapped behind one reference.
 */
using System;

namespace pages.Kulso.PTRExport
{
    public interface IExcelTechnology
    {
         bool IsOpened {
             get;
         }

         bool IsError {
             get;
         }

         string GetErrorMessage { 
             get;
         }

         void open(string FromFile);
         void close(string ToFile);
         void openWorkSheetByName(string wsname);
         void openWorkSheetByIndex(int idx);
         void closeWorkSheet();

         void prepareRow(int row);

         /// <summary>
         /// In both implementations the row is 1-based and sheet indexes are zero-based; col goes
         /// through the shared column table in EPPlus and is used directly as the cell index in
         /// NPOI.
         /// </summary>
         void PasteText(int row, int col, string val);

         void PasteDate(int row, int col, DateTime val);

         void PasteNumber(int row, int col, int val);
         void PasteNumber(int row, int col, double val);

         void PasteNumber(int row, int col, decimal val);

         string getColumnNameByIndex(int idx);

         void PasteFormula(int row, int col, string formulastr);

         string getCell(int row, int col);
         string getCellAsDateString(int row, int col);
         bool isFormulaCell(int row, int col);
         string getCellFormula(int row, int col);

         void EvaluateAll();
     }
}
