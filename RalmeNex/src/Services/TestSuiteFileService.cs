/*
 * Saves and loads test suites on disk in response to bus requests. A suite is one JSON file at the
 * requested path plus a folder beside it, named after the suite. That folder holds one JSON file
 * per case, named Name.btc, and the suite JSON lists those names in TestCasesFiles. Loading reads
 * the list back, rebuilds TestCases from the files and publishes TestSuiteAvailable. Failures
 * become ErrorMessageRequested messages instead of exceptions. Every file name passes through
 * GetPathInside, which keeps it within its base folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using System.IO;
using Newtonsoft.Json;
using RalmeNex.Resources;

namespace RalmeNex.Services
{
    public class TestSuiteFileService
    {
        /// <summary>
        /// Each instance adds its own handlers, so two instances would handle every request twice.
        /// </summary>
        public TestSuiteFileService() {
            Bus<LoadTestSuiteRequested>.Instance.MessageRecieved += LoadTestSuiteRequested;
            Bus<SaveTestSuiteRequested>.Instance.MessageRecieved += SaveTestSuiteRequested;
            Bus<SaveTestCaseRequested>.Instance.MessageRecieved += SaveTestCaseRequested;
        }

        private void SaveTestCaseRequested(object sender, BusEventArgs<SaveTestCaseRequested> e) {
            try {
                // Path is the folder that holds the case files (the Scripts folder); the other cases in it stay.
                var containerPath = e.Message.Path;

                Directory.CreateDirectory(containerPath);

                var testJson = JsonConvert.SerializeObject(e.Message.TestCase);
                var testFilePath = GetPathInside(containerPath, e.Message.TestCase.Name + ".btc");

                // An existing file with the same name is overwritten. A name that resolves outside
                // the folder throws and is reported as an error.
                File.WriteAllText(testFilePath, testJson);
            } catch (Exception ex) {
                // The error text reuses the suite-save message.
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = Texte.Could_not_save_suite + Environment.NewLine + Environment.NewLine + ex.Message });
            }
        }

        private void SaveTestSuiteRequested(object sender, BusEventArgs<SaveTestSuiteRequested> e) {
            try {

                // The case folder sits beside the suite file and takes the suite's name; for
                // example, tests/a.json with suite Login gives tests/Login.
                string containerPath = GetPathInside(Path.GetDirectoryName(e.Message.Path), e.Message.Suite.Name);

                if (Directory.Exists(containerPath)) {
                    // Deleting the folder first removes case files no longer in the suite. If a
                    // later step throws, the folder may be left partly written.
                    Directory.Delete(containerPath, true);
                }

                Directory.CreateDirectory(containerPath);
                // Rebuilt from TestCases so the saved JSON lists exactly the files written here;
                // two cases with the same name share one file and list the name twice.
                e.Message.Suite.TestCasesFiles = new List<string>();

                foreach (var test in e.Message.Suite.TestCases) {
                    var testJson = JsonConvert.SerializeObject(test);
                    var testFilePath = GetPathInside(containerPath, test.Name + ".btc");

                    e.Message.Suite.TestCasesFiles.Add(test.Name + ".btc");

                    File.WriteAllText(testFilePath, testJson);
                }

                // Serialized only after the file list is complete, so the list matches the case
                // files on disk.
                string json = JsonConvert.SerializeObject(e.Message.Suite);
                File.WriteAllText(e.Message.Path, json);

                // Sent only after every case file and the suite file have been written.
                Bus<TestSuiteSaved>.Instance.SendMessage(this, new TestSuiteSaved());
            } catch (Exception ex) {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = Texte.Could_not_save_suite + Environment.NewLine + Environment.NewLine + ex.Message });
            }
        }

        private void LoadTestSuiteRequested(object sender, BusEventArgs<LoadTestSuiteRequested> e) {
            try {// read JSON directly from a file
                string json = File.ReadAllText(e.Message.Path);
                var suite = JsonConvert.DeserializeObject<Shared.Models.TestSuite>(json);

                // Cases are rebuilt from the .btc files, replacing anything the suite JSON held in
                // TestCases.
                suite.TestCases = new List<Shared.Models.TestCase>();

                string containerPath = GetPathInside(Path.GetDirectoryName(e.Message.Path), suite.Name);
                // Path is taken from the request rather than from the stored JSON.
                suite.Path = e.Message.Path;
                // Cases load sorted by file name, not in the saved list order. A missing list or
                // file throws and ends in the error path.
                foreach (string file in suite.TestCasesFiles.OrderBy(o => o)) {
                    string testFile = File.ReadAllText(GetPathInside(containerPath, file));
                    var test = JsonConvert.DeserializeObject<Shared.Models.TestCase>(testFile);
                    suite.TestCases.Add(test);
                }
                // Browsers from the request, when non-empty, replace the suite's configured test
                // browsers.
                if (e.Message.Browsers != null && e.Message.Browsers.Length > 0) {
                    suite.TestRunConfiguration.TestBrowsers = e.Message.Browsers.ToList();
                }
                Bus<TestSuiteAvailable>.Instance.SendMessage(this, new TestSuiteAvailable() { Suite = suite, RunAfterLoad = e.Message.RunAfterLoad, ResultPath = e.Message.ResultPath, RecordVideo = e.Message.RecordVideo });
            } catch (Exception ex) {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = Texte.Could_not_load_suite + Environment.NewLine + Environment.NewLine + ex.Message });
                // Subscribers still get a TestSuiteAvailable, with Suite null, after the error
                // message.
                Bus<TestSuiteAvailable>.Instance.SendMessage(this, new TestSuiteAvailable() { Suite = null });
            }
        }

        /// <summary>
        /// Resolves relativePath against basePath and returns the absolute path, throwing
        /// InvalidDataException when it would land outside. Example: base /data/s with name
        /// ../x.btc resolves to /data/x.btc, which lacks the prefix /data/s/ and throws.
        /// </summary>
        private static string GetPathInside(string basePath, string relativePath) {
            // A null or empty base means the current directory. A trailing separator is forced so
            // that /data/s does not match a sibling such as /data/s2.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseFull, relativePath));
            // The prefix check ignores case, so differently cased spellings of the base still
            // match.
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidDataException("Path lies outside the folder " + baseFull + ": " + relativePath);
            }
            return full;
        }
    }
}
