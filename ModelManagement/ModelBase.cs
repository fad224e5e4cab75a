/*
 * Shared plumbing for wrappers around external command-line programs. It resolves input and output
 * file names against the executable's folder, deletes leftovers, writes text input, and runs the
 * program with no window until it exits. Subclasses call ClearInputOutputFiles, then write their
 * input, then Run, and afterwards parse the output file themselves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ModelManagement
{
    public class ModelBase
    {
        protected string exeFile;
        protected string exePath;
        protected string exeFileName;
        protected string inputFileName;
        protected string outputFileName;
        // The program's own output file; after an optimized run outputFileName names the
        // optimizer's file instead.
        protected readonly string programOutputFileName;

        public ModelBase(string exeFile, string inputFileName, string outputFileName)
        {
            // Failing here reports a wrong executable path before any file is written.
            if (!File.Exists(exeFile))
            {
                throw new FileNotFoundException(exeFile);
            }

            this.exeFile = exeFile;
            this.inputFileName = inputFileName;
            this.outputFileName = outputFileName;
            this.programOutputFileName = outputFileName;

            // 文件 exe 所在的路径
            this.exePath = Path.GetDirectoryName(exeFile);
            // 文件 exe 的名称
            this.exeFileName = Path.GetFileName(exeFile);
        }

        public void ClearInputOutputFiles()
        {
            // Deleting the output first lets callers treat a missing output file after Run as a
            // failed run; error.txt in the same folder is removed as well.
            string file = Path.Combine(exePath, inputFileName);
            if (File.Exists(file))
                File.Delete(file);

            file = Path.Combine(exePath, outputFileName);
            if (File.Exists(file))
                File.Delete(file);

            file = Path.Combine(exePath, "error.txt");
            if (File.Exists(file))
                File.Delete(file);
        }

        public void GenerateInputFile(string inputFileContent)
        {
            // input file encoding UTF 8 no BOM
            var encoding = new System.Text.UTF8Encoding(false);
            File.WriteAllText(Path.Combine(exePath, inputFileName), inputFileContent, encoding);
        }

        public virtual void Run()
        {
            // This changes the working directory of the whole process. The child inherits it
            // because StartInfo.WorkingDirectory is left empty, so paths the program opens
            // relative to its working directory resolve under ModelProgram.
            Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram"));
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(exeFile);
            //不显示程序窗口
            process.StartInfo.CreateNoWindow = true;
            //不启用shell启动进程
            process.StartInfo.UseShellExecute = false;
            process.Start();
            // Waits with no timeout, and the exit code is not read, so success is judged only by
            // the output files.
            process.WaitForExit();
            process.Dispose();
        }

        protected void RunExe(string exeFile)
        {
            // Returns silently when the path is empty, missing or does not end in .exe (compared
            // case-insensitively), so the caller sees no error and the expected output just does
            // not appear.
            if (string.IsNullOrEmpty(exeFile) || !File.Exists(exeFile))
                return;

            string fileExtension = Path.GetExtension(exeFile);
            if (fileExtension.ToLower() != ".exe")
                return;

            Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram"));
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(exeFile);
            //不显示程序窗口
            process.StartInfo.CreateNoWindow = true;
            //不启用shell启动进程
            process.StartInfo.UseShellExecute = false;
            process.Start();
            process.WaitForExit();
            process.Dispose();
        }
    }
}
