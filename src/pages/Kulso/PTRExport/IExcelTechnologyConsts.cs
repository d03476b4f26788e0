using System.Linq;

namespace pages.Kulso.PTRExport
{
    /// <summary>
    /// Column names of an .xlsx sheet, "A" to "XFD", and the way back from a name to its
    /// zero-based index.
    /// </summary>
    public static class IExcelTechnologyConsts
    {
        public static readonly string[] XlsxColumns = Enumerable.Range(0, 16384).Select(ColumnName).ToArray();

        private static string ColumnName(int idx)
        {
            string name = string.Empty;
            for (int n = idx + 1; n > 0; n = (n - 1) / 26)
            {
                name = (char)('A' + (n - 1) % 26) + name;
            }
            return name;
        }

        public static int getIndex(string colname)
        {
            int n = 0;
            foreach (char c in colname)
            {
                n = n * 26 + (c - 'A' + 1);
            }
            return n - 1;
        }
    }
}
