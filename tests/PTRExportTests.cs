/*
 * Tests the two spreadsheet back ends through IExcelTechnology against throwaway templates. Each
 * test builds a template with NPOI, then opens it through the back end chosen by extension,
 * selects a sheet, writes cells and closes to a new path. The saved file is reloaded with NPOI to
 * check values, formulas and date formats. Paste and read calls take a one-based row and a
 * zero-based column from getIndex, so (1, 1) is B1. Error cases check that a refused open or close
 * both throws and records its message.
 */
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using pages.Kulso.PTRExport;
using Xunit;

namespace PTRExport.Tests
{
    public class PTRExportTests
    {
        private static string TempFile(string ext)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call yields a fresh file
            // name in the temp folder.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
        }

        /// <summary>Writes a template with sheets "Munka1", "Munka2", ... in the file's format.</summary>
        private static string MakeTemplate(string ext, int sheets)
        {
            string path = TempFile(ext);
            // HSSF writes the binary .xls format and XSSF writes .xlsx, so the template matches
            // the extension the back end expects.
            IWorkbook wb = ext == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            for (int i = 1; i <= sheets; i++)
            {
                wb.CreateSheet("Munka" + i);
            }
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                wb.Write(fs);
            }
            return path;
        }

        private static IWorkbook Load(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // WorkbookFactory picks HSSF or XSSF from the file's content, so one loader checks
                // output from either back end.
                return WorkbookFactory.Create(fs);
            }
        }

        private static IExcelTechnology BackEnd(string ext)
        {
            // The same choice as MainWindow makes from the template's name.
            return ext == ".xls" ? (IExcelTechnology)new NPOIBase() : new EPPlusBase();
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void FillsTemplateAsTheWindowDoesAndReadsItBack(string ext)
        {
            string dest = TempFile(ext);
            IExcelTechnology xls = BackEnd(ext);
            xls.open(MakeTemplate(ext, 2));
            // Sheet indexes are zero-based, so the first sheet is written as 1 - 1.
            xls.openWorkSheetByIndex(1 - 1);
            xls.PasteText(1, IExcelTechnologyConsts.getIndex("B"), "alma");
            xls.PasteNumber(2, IExcelTechnologyConsts.getIndex("B"), 12.5);
            xls.PasteFormula(2, IExcelTechnologyConsts.getIndex("C"), "B2*2");
            xls.PasteFormula(4, IExcelTechnologyConsts.getIndex("A"), "B2+1");
            xls.openWorkSheetByIndex(2 - 1);
            // getIndex("AA") is 1 * 26 + 1 - 1 = 26, which is why the reload reads cell 26 of row
            // index 2.
            xls.PasteDate(3, IExcelTechnologyConsts.getIndex("AA"), new DateTime(2024, 2, 29));
            xls.openWorkSheetByIndex(0);
            xls.EvaluateAll();
            xls.close(dest);

            IWorkbook wb = Load(dest);
            ISheet first = wb.GetSheetAt(0);
            Assert.Equal("alma", first.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal(12.5, first.GetRow(1).GetCell(1).NumericCellValue);
            Assert.Equal("B2*2", first.GetRow(1).GetCell(2).CellFormula);
            Assert.Equal("B2+1", first.GetRow(3).GetCell(0).CellFormula);
            ICell date = wb.GetSheetAt(1).GetRow(2).GetCell(26);
            Assert.True(DateUtil.IsCellDateFormatted(date));
            Assert.Equal(new DateTime(2024, 2, 29), date.DateCellValue);
            if (ext == ".xls")
            {
                // Only the .xls output is checked for a cached result: 12.5 * 2 = 25.
                Assert.Equal(25.0, first.GetRow(1).GetCell(2).NumericCellValue);
            }

            IExcelTechnology back = BackEnd(ext);
            back.open(dest);
            back.openWorkSheetByIndex(0);
            Assert.Equal("alma", back.getCell(1, 1));
            Assert.True(back.isFormulaCell(2, 2));
            Assert.False(back.isFormulaCell(2, 1));
            Assert.Equal("B2*2", back.getCellFormula(2, 2));
            back.openWorkSheetByIndex(1);
            // The date comes back as year.month.day with dots, from row 3, column 26 (AA3).
            Assert.Equal("2024.02.29", back.getCellAsDateString(3, 26));
        }

        [Fact]
        public void ColumnNamesAndIndexesAgree()
        {
            string[] names = { "A", "Z", "AA", "ZZ", "AAA", "XFD" };
            // XFD traces as 24 * 676 + 6 * 26 + 4 - 1 = 16383, and ZZ as 26 * 26 + 26 - 1 = 701.
            int[] indexes = { 0, 25, 26, 701, 702, 16383 };
            for (int i = 0; i < names.Length; i++)
            {
                Assert.Equal(indexes[i], IExcelTechnologyConsts.getIndex(names[i]));
                // getColumnNameByIndex must invert getIndex for every pair listed.
                Assert.Equal(names[i], new EPPlusBase().getColumnNameByIndex(indexes[i]));
            }
        }

        [Fact]
        public void RefusedOpenAndSaveLeaveTheError()
        {
            NPOIBase npoi = new NPOIBase();
            // Opening an .xlsx template with NPOIBase throws, leaves IsOpened false and stores the
            // thrown message in GetErrorMessage.
            Exception ex = Assert.Throws<Exception>(() => npoi.open(MakeTemplate(".xlsx", 1)));
            Assert.True(npoi.IsError);
            Assert.False(npoi.IsOpened);
            Assert.Equal(npoi.GetErrorMessage, ex.Message);
            Assert.StartsWith("Nyitás", ex.Message);

            npoi = new NPOIBase();
            npoi.open(MakeTemplate(".xls", 1));
            Assert.True(npoi.IsOpened);
            // Closing an .xls workbook to an .xlsx path is refused, with a message starting
            // "Zárás".
            ex = Assert.Throws<Exception>(() => npoi.close(TempFile(".xlsx")));
            Assert.True(npoi.IsError);
            Assert.StartsWith("Zárás", npoi.GetErrorMessage);

            EPPlusBase epplus = new EPPlusBase();
            epplus.open(MakeTemplate(".xlsx", 1));
            Assert.False(epplus.IsError);
            // TempFile("") names a folder that does not exist, so saving into it fails.
            ex = Assert.Throws<Exception>(() => epplus.close(Path.Combine(TempFile(""), "out.xlsx")));
            Assert.True(epplus.IsError);
            Assert.Equal(epplus.GetErrorMessage, ex.Message);
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void OpenWorkSheetByNameSwitchesOnlyToAKnownName(string ext)
        {
            string dest = TempFile(ext);
            IExcelTechnology xls = BackEnd(ext);
            xls.open(MakeTemplate(ext, 3));
            xls.openWorkSheetByIndex(0);
            xls.openWorkSheetByName("Munka2");
            xls.PasteText(1, 0, "elso");
            // An unknown name leaves Munka2 selected, so "masodik" lands on the second sheet and
            // the first sheet stays empty.
            xls.openWorkSheetByName("nincs");
            xls.PasteText(2, 0, "masodik");
            xls.close(dest);

            IWorkbook wb = Load(dest);
            Assert.Null(wb.GetSheetAt(0).GetRow(0));
            Assert.Null(wb.GetSheetAt(0).GetRow(1));
            Assert.Equal("elso", wb.GetSheetAt(1).GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("masodik", wb.GetSheetAt(1).GetRow(1).GetCell(0).StringCellValue);
        }

        [Fact]
        public void XlsDateStyleKeysKeepSheetAndColumnApart()
        {
            string dest = TempFile(".xls");
            NPOIBase xls = new NPOIBase();
            xls.open(MakeTemplate(".xls", 12));
            xls.openWorkSheetByIndex(1);
            // Sheet 1 with column 12 and sheet 11 with column 2 would both read 112 if their
            // digits were joined without a separator. Both cells must still come out
            // date-formatted.
            xls.PasteDate(1, 12, new DateTime(2024, 2, 29));
            xls.openWorkSheetByIndex(11);
            xls.PasteDate(1, 2, new DateTime(2024, 2, 29));
            xls.close(dest);

            IWorkbook wb = Load(dest);
            Assert.True(DateUtil.IsCellDateFormatted(wb.GetSheetAt(1).GetRow(0).GetCell(12)));
            Assert.True(DateUtil.IsCellDateFormatted(wb.GetSheetAt(11).GetRow(0).GetCell(2)));
        }
    }
}
