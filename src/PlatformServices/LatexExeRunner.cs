/*
 * Runs external processes for LaTeX support: xelatex on an input file in a working folder under
 * DataDir, or unzip to unpack an archive into the static resources folder. Each public run call
 * stores its handlers in fields and starts one child process. Lines from stdout and stderr stream
 * to the handlers, and the exit code selects the done, canceled or exception handler. A single
 * process field is shared, so a new run replaces both the handlers and the process that
 * CancelProcess targets.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.PlatformServices
{
    public partial class LatexExeRunner : ILatexExeRunner
    {
        /// <summary>
        /// {0} is replaced by the LaTeX installation folder. With /x, the template yields TEXMF=/x,
        /// TEXMFCNF=/x/web2c and the three other variables, each rooted at /x.
        /// </summary>
        private readonly static string environmentVariableTemplate = @"TEXMF={0}; TEXMFCNF={0}/web2c; TEXMFCACHE={0}/texmf-var; TEXFONTS={0}/fonts; TEXFORMATS={0}/web2c;";

        /// <summary>
        /// The latest run's process, used by CancelProcess and disposed when the next run starts.
        /// </summary>
        private Process process;
        private string workingDir = String.Empty;
        private string exe = "xelatex";
        private string input;
        private string output;
        private Action<string> outputHandler;
        private Action<string> errorHandler;
        private Action doneHandler;
        private Action canceledHandler;
        private Action<Exception> exceptionHandler;
        /// <summary>
        /// When false, exit code 1 counts as success along with 0.
        /// </summary>
        private bool handleErrors;

        /// <summary>
        /// Returns once the process has started. Completion arrives later through doneHandler,
        /// canceledHandler or exceptionHandler, raised from the process's event callbacks.
        /// </summary>
        public void RunLatex(string input, string output, bool handleErrors, Action<string> outputHandler, Action<string> errorHandler, Action doneHandler, Action canceledHandler, Action<Exception> exceptionHandler)
        {
            this.exe = "xelatex";
            this.input = input;
            this.output = output;
            this.outputHandler = outputHandler;
            this.errorHandler = errorHandler;
            this.doneHandler = doneHandler;
            this.canceledHandler = canceledHandler;
            this.exceptionHandler = exceptionHandler;
            // Created if missing. It is the child's working directory, so files xelatex writes
            // with relative names land under DataDir/latex_plugin_tmp.
            this.workingDir = Path.Combine(GlobalServices.ApplicationInfo.DataDir, "latex_plugin_tmp");
            this.handleErrors = handleErrors;

            if (!Directory.Exists(workingDir))
            {
                Directory.CreateDirectory(workingDir);
            }

            StartOutputtingProcess(GetLatexProcess());
        }

        public bool IsLatexInstalled()
        {
            return Directory.Exists(GlobalServices.ApplicationInfo.LatexInstallationDir);
        }

        /// <summary>
        /// Unpacks into StaticResourceDir, the parent of LatexInstallationDir, which is the folder
        /// IsLatexInstalled checks. handleErrors is not set here, so the value from the last
        /// RunLatex decides how exit code 1 is treated.
        /// </summary>
        public void UnzipLatex(string outputZip, Action<string> outputHandler, Action<string> errorHandler, Action doneHandler, Action canceledHandler, Action<Exception> exceptionHandler)
        {
            this.exe = "unzip";
            this.workingDir = GlobalServices.ApplicationInfo.StaticResourceDir;
            this.input = outputZip;
            this.outputHandler = outputHandler;
            this.errorHandler = errorHandler;
            this.doneHandler = doneHandler;
            this.canceledHandler = canceledHandler;
            this.exceptionHandler = exceptionHandler;

            StartOutputtingProcess(GetUnzipProcess());
        }

        private Process GetLatexProcess()
        {
            Process p = new Process();
            p.StartInfo.FileName = exe;
            // The input is wrapped in single quotes: doc.tex gives -halt-on-error 'doc.tex'.
            p.StartInfo.Arguments = String.Format(@"-halt-on-error '{0}'", input);
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WorkingDirectory = workingDir;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            // The environment is cleared first, so the child sees only PATH and the template's TeX
            // variables, not the user's.
            p.StartInfo.EnvironmentVariables.Clear();
            // The child's PATH puts the LaTeX folder ahead of the inherited entries, unless the
            // inherited PATH already contains that folder.
            p.StartInfo.EnvironmentVariables.Add("PATH", GetPathVariableWithDir(GlobalServices.ApplicationInfo.LatexInstallationDir));
            // Each NAME=value of the template becomes a variable of its own.
            foreach (var variable in String.Format(environmentVariableTemplate, GlobalServices.ApplicationInfo.LatexInstallationDir).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splitting with a limit of 2 keeps any '=' that appears inside the value.
                var nameAndValue = variable.Trim().Split(new[] { '=' }, 2);
                p.StartInfo.EnvironmentVariables.Add(nameAndValue[0], nameAndValue[1]);
            }

            return p;
        }

        private Process GetUnzipProcess()
        {
            Process p = new Process();
            p.StartInfo.FileName = exe;
            // -o overwrites existing files without asking, and -d unpacks into the working folder.
            p.StartInfo.Arguments = String.Format(@"-o {0} -x \* -d {1}", input, workingDir);
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WorkingDirectory = workingDir;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.EnvironmentVariables.Clear();
            // GetPathVariable is called with no extra folders, so the child gets the inherited
            // PATH unchanged.
            p.StartInfo.EnvironmentVariables.Add("PATH", GetPathVariable());

            return p;
        }

        private void StartOutputtingProcess(Process p)
        {
            // The previous run's process is let go here, since its handlers are replaced.
            this.process?.Dispose();
            this.process = p;

            // Required for the Exited event to be raised.
            p.EnableRaisingEvents = true;

            p.ErrorDataReceived += (s, args) =>
            {
                if (args.Data != null)
                {
                    errorHandler(args.Data);
                }
            };

            p.OutputDataReceived += (s, args) =>
            {
                if (args.Data != null)
                {
                    outputHandler(args.Data);
                }
            };

            p.Exited += (s, args) =>
            {
                try
                {
                    // && binds tighter than ||, so this means exit code 0, or exit code 1 when
                    // handleErrors is false.
                    if (p.ExitCode == 0 || p.ExitCode == 1 && !handleErrors)
                    {
                        doneHandler();
                    }
                    else if (p.ExitCode == 9 || p.ExitCode == 128 + 9)
                    {
                        // Exit code 9, or the 128 + 9 of a process killed by SIGKILL, is treated
                        // as cancellation.
                        canceledHandler();
                    }
                    else
                    {
                        exceptionHandler(new Exception("Something went wrong when running external process. Exit code: " + p.ExitCode));
                    }
                }
                catch (Exception e)
                {
                    exceptionHandler(e);
                }
            };

            // All handlers are attached before Start. The asynchronous reads begin only after the
            // pid line has been sent to outputHandler.
            p.Start();
            outputHandler("Process started with pid " + p.Id);
            p.BeginErrorReadLine();
            p.BeginOutputReadLine();
        }

        public void CancelProcess()
        {
            // The reads are stopped first, so no further lines reach the handlers after a cancel.
            process.CancelOutputRead();
            process.CancelErrorRead();
            // On any other platform, no kill is sent and only the reads stop.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process p = new Process();
                p.StartInfo.FileName = "kill";
                // SIGKILL to the running process itself, e.g. "-9 4321"; the exit that follows
                // is the cancellation.
                p.StartInfo.Arguments = "-9 " + process.Id;

                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WorkingDirectory = "";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                p.Start();
            }
        }

        /// <summary>
        /// Extra folders come first, followed by the current PATH, joined with the platform
        /// separator: /tex and /usr/bin give /tex:/usr/bin on macOS.
        /// </summary>
        private string GetPathVariable(params string[] additionalPaths)
        {
            var paths = new List<string>();

            paths.AddRange(additionalPaths);
            paths.Add(Environment.GetEnvironmentVariable("PATH"));
            return String.Join(Path.PathSeparator.ToString(), paths.ToArray());
        }

        private string GetPathVariableWithDir(string customDir)
        {
            var currentPath = Environment.GetEnvironmentVariable("PATH");
            // Contains is a substring test, so customDir also counts as present when it appears
            // inside a longer PATH entry.
            if (!currentPath.Contains(customDir))
            {
                return GetPathVariable(customDir);
            }

            return currentPath;
        }
    }
}
