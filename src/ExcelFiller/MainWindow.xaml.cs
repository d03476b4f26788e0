/*
 * Fills an Excel template from a delimited text file as soon as the window has rendered, then
 * opens the result and exits. The template's extension picks the NPOI or EPPlus backend, and both
 * are driven through the same IExcelTechnology reference. Each data line selects a sheet, row,
 * column and type. After the last line the first sheet is reselected, formulas are evaluated and
 * the workbook is saved to the destination path. Any exception shows a message box and shuts the
 * application down without opening a file.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Globalization;

namespace ExcelFiller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private string[] XlsData;

        private pages.Kulso.PTRExport.IExcelTechnology Xls;

        public MainWindow()
        {
            // The Hungarian culture makes Double.Parse expect a comma as the decimal separator,
            // and it governs how DateTime.Parse reads date values.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("hu-HU");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("hu-HU");

            InitializeComponent();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                XlsData = System.IO.File.ReadAllLines(
                    App.getDataFile(), Encoding.UTF8);

                // The test ignores case, so Report.XLS uses NPOI; anything else, including .xlsx,
                // uses EPPlus.
                if (App.getTemplFile().ToLower().EndsWith(".xls"))
                {
                    Xls = new pages.Kulso.PTRExport.NPOIBase();
                }
                else { 
                    Xls = new pages.Kulso.PTRExport.EPPlusBase();
                }

                Xls.open(App.getTemplFile());

                string[] aktline = null;
                int aktsheet = -1; int sheet = 0; int row = 0;
                string colname = string.Empty;
                string cellval = string.Empty;
                string celltype = string.Empty;

                foreach (string line in XlsData)
                {
                    // Each line has the form sheet$row$column$type$value with a 1-based sheet
                    // number. For 2$5$C$N$12.5, the sheet at index 1 is selected and 12.5 goes to
                    // row 5, column C. Only the fifth part is used as the value, so text after a
                    // further $ is dropped, and a line with fewer than five parts throws.
                    aktline = line.Split('$');
                    sheet = int.Parse(aktline[0]);
                    row = int.Parse(aktline[1]);
                    colname = aktline[2];
                    celltype = aktline[3];
                    cellval = aktline[4];

                    // The sheet is switched only when the number changes, so consecutive lines for
                    // the same sheet reuse the current one.
                    if (aktsheet != sheet)
                    {
                        Xls.openWorkSheetByIndex(sheet - 1);
                        aktsheet = sheet;
                    }

                    // Type codes other than S, N, D and F are skipped without any message.
                    if(celltype.Equals("S")) {
                        Xls.PasteText(row, pages.Kulso.PTRExport.IExcelTechnologyConsts.getIndex(colname), cellval);
                    } else if(celltype.Equals("N")) {
                        // Dots become commas so that 12.5 reads as 12,5, which parses under hu-HU
                        // as twelve and a half.
                        Xls.PasteNumber(row, pages.Kulso.PTRExport.IExcelTechnologyConsts.getIndex(colname), Double.Parse(cellval.Replace('.', ',')));
                    }
                    else if (celltype.Equals("D"))
                    {
                        Xls.PasteDate(row, pages.Kulso.PTRExport.IExcelTechnologyConsts.getIndex(colname), DateTime.Parse(cellval));
                    }
                    else if (celltype.Equals("F"))
                    {
                        Xls.PasteFormula(row, pages.Kulso.PTRExport.IExcelTechnologyConsts.getIndex(colname), cellval);
                    }
                }

                Xls.openWorkSheetByIndex(0);

                Xls.EvaluateAll();

                Xls.close(App.getDestFile());


            }
            catch (System.Exception ex)
            {
                // Parse errors from bad data lines get a short message; every other failure gets
                // the full exception text.
                if (ex.Message.ToLower().StartsWith("input string was not in a correct format"))
                {
                    MessageBox.Show("Nem sikerült az excelt fájlt létrehozni, a kivétel üzenete: " + ex.Message);
                    Application.Current.Shutdown();
                    return;
                }

                MessageBox.Show("Nem sikerült az excelt fájlt létrehozni, valószínű hogy már megnyitotta a fájlt. \r\n Részletek: \r\n " + ex.ToString() + "\r\n" + ex.Message + "\r\n");
                Application.Current.Shutdown();
                return;
            }

            this.LBInfo.Content = "Fájl megnyitása: ";

            // UseShellExecute opens the saved file with whatever application is associated with
            // its extension.
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            startInfo.UseShellExecute = true;
            startInfo.RedirectStandardOutput = false;
            startInfo.CreateNoWindow = false;
            startInfo.FileName = App.getDestFile();
            process.StartInfo = startInfo;
            process.Start();
            
            Application.Current.Shutdown();
        }
    }
}
