/*
 * Reads three command-line arguments at startup and exposes them through static getters to the
 * rest of the program: the data file, the output file and the template.
 */
using System;
using System.Windows;

namespace ExcelFiller {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        private static string DataFile;
        private static string DestFile;
        private static string TemplFile;

        /// <summary>
        /// args[0] is the program path, so the three values start at index 1; if any is missing,
        /// the constructor throws.
        /// </summary>
        public App() {
            string[] args = Environment.GetCommandLineArgs();
            DataFile = args[1];
            DestFile = args[2];
            TemplFile = args[3];
        }

        public static string getDataFile() {
            return DataFile;
        }
        public static string getDestFile() {
            return DestFile;
        }
        public static string getTemplFile() {
            return TemplFile;
        }
    }
}
