using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Sdmt.Classes
{
    /// <summary>
    /// classe adibita alla gestione dei file di log
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Dimensione massima del file di diagnostica
        /// </summary>
        private static readonly long MaxLogFileSizeBytes = 1024 * 1024;

        /// <summary>
        /// Separatore per il log
        /// </summary>
        private const string LogSeparator = "--- Log Start ---";

        /// <summary>
        /// scrive la riga nel file di log
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="ClassName"></param>
        /// <param name="Message"></param>
        public static void WriteLog(string Id = "", string ClassName = "", string Message = "")
        {
            // Ottenere il percorso della cartella "AppData"
            string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt");
            Directory.CreateDirectory(appDataPath);
            // Creare il nome del file
            string fileName = Path.Combine(appDataPath, "Logs.log");

            // Verificare se il file esiste già
            if (!File.Exists(fileName))
            {
                // Creare il file e inserire l'intestazione se non esiste
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    // Creation happens outside the try block, so an error here propagates to the
                    // caller instead of being swallowed.
                    sw.WriteLine("Data --- Riga ---- Classe ---- Commento");
                }
            }

            // Failures while appending are ignored so that logging never interrupts the caller.
            try
            {
                using (StreamWriter sw = new StreamWriter(fileName, true))
                {
                    // Inserire la data e l'ora corrente
                    sw.WriteLine($"{DateTime.Now} {Id} {ClassName} {Message}");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Scrive nel file Log.log il msg
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ex"></param>
        /// <param name="hasSeparator"></param>
        /// <param name="isWarning"></param>
        /// <param name="writeLog">writes the message even when verbose logging is off</param>
        /// <param name="ShowMessageBox">also shows the message in a message box; show and showMessage do the same</param>
        /// <param name="showToast">also shows the message through the main window</param>
        public static void Wl(string msg, Exception ex = null, bool isWarning = false, bool hasSeparator = true,
            bool show = false, bool showMessage = false, bool ShowMessageBox = false, bool showToast = false, bool writeLog = false)
        {
            // The timestamp is added here and W adds another, so entries written through Wl carry
            // two timestamps.
            msg = $"{DateTime.Now}: {msg}";
            // An exception is always written; plain messages are written only when verbose logging
            // is enabled or the caller asks for it.
            if (ex != null)
            {
                W($"{msg} \n{ex.Message}\n{ex.StackTrace}");
            }
            else if (writeLog || Sdmt.ViewModel.MainViewModel.VerboseLog)
            {
                W(msg);
            }
            string text = ex == null ? msg : $"{msg}\n{ex.Message}";
            if (show || showMessage || ShowMessageBox)
            {
                MessageBox.Show(text, Properties.Testi.Error, MessageBoxButton.OK, isWarning ? MessageBoxImage.Warning : MessageBoxImage.Error);
            }
            if (showToast)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ShowMessageBoxMessage { Content = text, Header = Properties.Testi.Error, Icon = MessageBoxImage.Warning });
            }
        }

        /// <summary>
        /// scrive un msg all'interno del file di Diagnostica
        /// </summary>
        /// <param name="msg"></param>
        public static void W(string msg)
        {
            string appDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Sdmt");
            // The folder must exist before the StreamWriter below creates the file, otherwise
            // opening the file fails.
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }
            string fileName = Path.Combine(appDataPath, "DiagnosticLog.txt");

            // A new file starts with the system summary and the separator so that TrimLogIfNeeded
            // and UpdateHeader can find where the entries begin.
            if (!File.Exists(fileName))
            {
                using (StreamWriter writer = new StreamWriter(fileName, false))
                {
                    string str = BuildSystemInfo();
                    writer.WriteLine(str);
                    writer.WriteLine(LogSeparator);
                }
            }
            // Trimming runs before the new entry is appended, so the file can grow past the limit
            // by up to one entry until the next call.
            TrimLogIfNeeded(fileName);

            try
            {
                using (StreamWriter writer = new StreamWriter(fileName, true))
                {
                    string entry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}: {msg};";
                    writer.WriteLine(entry);
                }
            }
            catch
            {
                // Swallow any exceptions during logging
            }
        }

        /// <summary>
        /// scrive il file Log.log con le info di diagnostica
        /// </summary>
        /// <param name="code"></param>
        /// <param name="desc"></param>
        /// <param name="file"></param>
        public static void W(int code = 0, string desc = "", string file = "")
        {
            // This overload writes nothing unless Constants.debug is true.
            if (Constants.debug == false)
            {
                return;
            }
            // Ottenere il percorso della cartella "ApplicationData"
            string appDataPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"));
            // Creare il nome del file
            string fileName = Path.Combine(appDataPath, "DiagnosticLog.txt");

            // Verificare se il file esiste già
            if (!File.Exists(fileName))
            {
                // Creare il file e inserire l'intestazione se non esiste
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    // Informazioni sul processore
                    string processorInfo = GetProcessorInfo();
                    // Informazioni sulla RAM installata
                    ulong installedRAM = GetInstalledRAM();
                    // Informazioni sul sistema operativo
                    string osVersion = System.Environment.OSVersion.ToString();
                    string clrVersion = System.Environment.Version.ToString();
                    string machineName = System.Environment.MachineName;
                    string userName = System.Environment.UserName;
                    string userDomainName = System.Environment.UserDomainName;
                    string currentDirectory = System.Environment.CurrentDirectory;
                    string systemDirectory = System.Environment.SystemDirectory;
                    string is64BitOS = System.Environment.Is64BitOperatingSystem.ToString();
                    string is64BitProcess = System.Environment.Is64BitProcess.ToString();
                    string workingSet = System.Environment.WorkingSet.ToString();

                    // This header ends without LogSeparator, so a file first created by this
                    // overload has no separator, and trimming keeps only its first line as header.
                    string systemInfo =
                        "Informazioni sul sistema:\n" +
                        "Processore: " + processorInfo + "\n" +
                        "RAM installata: " + installedRAM.ToString() + " GB\n" +
                        "Versione del sistema operativo: " + osVersion + "\n" +
                        "Versione del CLR: " + clrVersion + "\n" +
                        "Nome macchina: " + machineName + "\n" +
                        "Nome utente: " + userName + "\n" +
                        "Dominio utente: " + userDomainName + "\n" +
                        "Directory corrente: " + currentDirectory + "\n" +
                        "Directory di sistema: " + systemDirectory + "\n" +
                        "Sistema operativo a 64 bit: " + is64BitOS + "\n" +
                        "Processo a 64 bit: " + is64BitProcess + "\n" +
                        "Dimensione memoria di lavoro: " + workingSet + " byte\n";
                    sw.WriteLine(systemInfo);
                }
            }

            // Inserire i dati nel file
            try
            {
                using (StreamWriter sw = new StreamWriter(fileName, true))
                {
                    // Creare la linea con la data e l'ora
                    DateTime dateTime = DateTime.Now;
                    // Fields are separated by semicolons in the order time, file, code,
                    // description.
                    sw.WriteLine($"{dateTime};{file};{code};{desc}");
                }
            }
            catch (Exception) { }
        }



        /// <summary>
        /// Rimuove voci più vecchie se il file supera il limite
        /// </summary>
        /// <param name="fileName"></param>
        private static void TrimLogIfNeeded(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            // Files up to 1,048,576 bytes (1024 * 1024) are left untouched; trimming only starts
            // once the limit is passed.
            if (fileInfo.Length <= MaxLogFileSizeBytes)
            {
                return;
            }

            var lines = File.ReadAllLines(fileName).ToList();
            // The separator line splits the system-info header from the entries; if it is missing,
            // index 0 keeps only the first line as header and treats everything after it as
            // entries.
            int separatorIndex = lines.FindIndex(l => l == LogSeparator);
            if (separatorIndex < 0)
            {
                separatorIndex = 0;
            }

            var header = lines.Take(separatorIndex + 1).ToList();
            var entries = lines.Skip(separatorIndex + 1).ToList();

            // Drops the oldest entry one at a time until header plus remaining entries fit in one
            // megabyte of UTF-8 text; if even the header alone is larger, all entries are removed.
            while (entries.Count > 0)
            {
                // The size is measured on the joined text, so the trailing newline that
                // WriteAllLines adds is not counted and the rewritten file can exceed the limit by
                // one line break.
                string content = string.Join(Environment.NewLine, header.Concat(entries));
                if (Encoding.UTF8.GetByteCount(content) <= MaxLogFileSizeBytes)
                {
                    break;
                }
                entries.RemoveAt(0);
            }

            File.WriteAllLines(fileName, header.Concat(entries));
        }



        /// <summary>
        /// Crea la stringa con le informazioni di diagnostica
        /// </summary>
        /// <returns></returns>
        private static string BuildSystemInfo()
        {
            var sb = new StringBuilder();
            string osDesc = RuntimeInformation.OSDescription;

            sb.AppendLine($"Data e ora info generate: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine();
            sb.AppendLine("Informazioni sul sistema:");
            sb.AppendLine("Processore: " + GetProcessorInfo());
            sb.AppendLine($"RAM installata (stima): {GetInstalledRAM()} GB");
            sb.AppendLine("Versione OS: " + osDesc);
            sb.AppendLine($"Versione CLR: {Environment.Version}");
            sb.AppendLine("Nome macchina: " + Environment.MachineName);
            sb.AppendLine("Utente: " + Environment.UserName);
            sb.AppendLine("Dominio utente: " + Environment.UserDomainName);
            sb.AppendLine("Directory corrente: " + Environment.CurrentDirectory);
            sb.AppendLine("Directory di sistema: " + Environment.SystemDirectory);
            sb.AppendLine($"OS a 64 bit: {Environment.Is64BitOperatingSystem}");
            sb.AppendLine($"Processo a 64 bit: {Environment.Is64BitProcess}");
            sb.AppendLine($"Working set: {Environment.WorkingSet} byte");
            sb.AppendLine();

            sb.AppendLine("Diagnostica avanzata:");
            sb.AppendLine($"Logical cores: {Environment.ProcessorCount}");

            // CPU clock speed
            try
            {
                var cpuSearcher = new ManagementObjectSearcher(
                    "SELECT Name, MaxClockSpeed FROM Win32_Processor");
                foreach (ManagementObject mo in cpuSearcher.Get())
                    sb.AppendLine($"CPU: {mo["Name"]} @ {mo["MaxClockSpeed"]} MHz");
            }
            catch { }

            // Total / Free physical memory
            try
            {
                var memSearcher = new ManagementObjectSearcher(
                    "SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem");
                var mem = memSearcher.Get().Cast<ManagementObject>().FirstOrDefault();
                if (mem != null)
                {
                    // Win32_OperatingSystem reports these values in kilobytes, so dividing by 1024
                    // gives MB, for example 16,777,216 KB becomes 16384 MB.
                    ulong totalKB = Convert.ToUInt64(mem["TotalVisibleMemorySize"]);
                    ulong freeKB = Convert.ToUInt64(mem["FreePhysicalMemory"]);
                    sb.AppendLine($"RAM totale: {totalKB / 1024} MB");
                    sb.AppendLine($"RAM disponibile: {freeKB / 1024} MB");
                }
            }
            catch { }

            // Disk drives
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady))
            {
                // Dividing by 1024^3 as a double keeps the fraction for the F1 format, for example
                // 256,060,514,304 bytes shows as 238.5 GB.
                double totalGB = drive.TotalSize / (1024.0 * 1024 * 1024);
                double freeGB = drive.AvailableFreeSpace / (1024.0 * 1024 * 1024);
                sb.AppendLine($"{drive.Name} – Tot: {totalGB:F1} GB, " +
                              $"Libero: {freeGB:F1} GB");
            }

            // Video controllers
            try
            {
                var gpuSearcher = new ManagementObjectSearcher(
                    "SELECT Name, AdapterRAM FROM Win32_VideoController");
                foreach (ManagementObject mo in gpuSearcher.Get())
                {
                    // AdapterRAM is in bytes; dividing by 1024 * 1024 gives whole MB, for example
                    // 4,293,918,720 becomes 4095.
                    ulong vram = Convert.ToUInt64(mo["AdapterRAM"]) / (1024 * 1024);
                    sb.AppendLine($"GPU: {mo["Name"]} ({vram} MB)");
                }
            }
            catch { }

            // Network adapters
            foreach (var nic in NetworkInterface
                                 .GetAllNetworkInterfaces()
                                 .Where(n => n.OperationalStatus == OperationalStatus.Up))
            {
                var ipv4 = nic.GetIPProperties().UnicastAddresses
                                  .Where(ip => ip.Address.AddressFamily ==
                                               System.Net.Sockets.AddressFamily.InterNetwork)
                                  .Select(ip => ip.Address.ToString());
                // Only interfaces that are up are listed, each with its IPv4 addresses joined by
                // commas, or an empty list if it has none.
                sb.AppendLine($"{nic.Name} – MAC={nic.GetPhysicalAddress()} IP={string.Join(", ", ipv4)}");
            }

            // OS install time
            try
            {
                var osSearcher = new ManagementObjectSearcher(
                    "SELECT InstallDate FROM Win32_OperatingSystem");
                var os = osSearcher.Get().Cast<ManagementObject>().FirstOrDefault();
                if (os != null)
                {
                    // WMI returns dates in DMTF format, which this converter turns into a local
                    // DateTime.
                    DateTime install = ManagementDateTimeConverter
                                       .ToDateTime(os["InstallDate"].ToString());
                    sb.AppendLine($"Data installazione OS: {install:yyyy-MM-dd}");
                }
            }
            catch { }

            // System uptime
            try
            {
                var upt = new ManagementObjectSearcher(
                          "SELECT LastBootUpTime FROM Win32_OperatingSystem")
                          .Get().Cast<ManagementObject>().FirstOrDefault();
                if (upt != null)
                {
                    DateTime boot = ManagementDateTimeConverter
                                    .ToDateTime(upt["LastBootUpTime"].ToString());
                    // Uptime is the local time minus the last boot time, shown as days, hours and
                    // minutes.
                    TimeSpan up = DateTime.Now - boot;
                    sb.AppendLine($"Uptime: {up.Days}d {up.Hours}h {up.Minutes}m");
                }
            }
            catch
            {
                // Unlike the other sections, a failure here still writes a line, so the header
                // always shows an uptime entry.
                sb.AppendLine("Uptime: non disponibile");
            }

            // Display resolution
            sb.AppendLine($"Risoluzione schermo: " +
                          $"{SystemParameters.PrimaryScreenWidth}x" +
                          $"{SystemParameters.PrimaryScreenHeight}");

            // Current process
            try
            {
                var proc = Process.GetCurrentProcess();
                sb.AppendLine($"Processo ID: {proc.Id}, Threads: {proc.Threads.Count}, " +
                              $"Memoria privata: {proc.PrivateMemorySize64 / (1024 * 1024)} MB");
            }
            catch { }

            return sb.ToString();
        }

        /// <summary>
        /// Legge le informazioni relative al processore
        /// </summary>
        /// <returns></returns>
        private static string GetProcessorInfo()
        {
            string processorInfo = string.Empty;

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                {
                    foreach (ManagementObject result in searcher.Get())
                    {
                        // If the Name property is null, ToString throws and the catch block
                        // returns the error text in place of a name.
                        processorInfo = result["Name"].ToString();
                        // Only the first processor returned is reported, even on machines with
                        // several sockets.
                        break; // Interrompi il ciclo dopo aver ottenuto le informazioni di un processore
                    }
                }
            }
            catch (Exception ex)
            {
                processorInfo = "Errore nel recupero delle informazioni sul processore: " + ex.Message;
            }

            return processorInfo;
        }

        /// <summary>
        /// Legge la RAM installata sel sistema
        /// </summary>
        /// <returns></returns>
        private static ulong GetInstalledRAM()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject result in searcher.Get())
                    {
                        // Ottieni la quantità totale di memoria fisica installata in byte e converti in gigabyte
                        return Convert.ToUInt64(result["TotalPhysicalMemory"]) / (1024 * 1024 * 1024);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore nel recupero delle informazioni sulla RAM: " + ex.Message);
            }

            // Returns 0 when the query fails or returns no rows, so a header showing 0 GB means
            // the value could not be read.
            return 0;
        }

        /// <summary>
        /// Scrive una versione "aggiornata" dei dati di diagnostica su disco.
        /// Se il file esiste viene sostituita la parte tecnica preservando i log.
        /// </summary>
        public static void UpdateHeader()
        {
            string appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt");
            // CreateDirectory does nothing when the folder already exists, so no existence check
            // is needed here.
            Directory.CreateDirectory(appDataPath);
            string fileName = Path.Combine(appDataPath, "DiagnosticLog.txt");

            if (!File.Exists(fileName))
            {
                // Prima esecuzione
                File.WriteAllText(fileName, BuildSystemInfo() + Environment.NewLine
                                              + LogSeparator + Environment.NewLine);
                return;
            }

            var lines = File.ReadAllLines(fileName).ToList();
            int separatorIndex = lines.FindIndex(l => l == LogSeparator);
            // Same fallback as in TrimLogIfNeeded: without a separator the first line is treated
            // as the old header and discarded.
            if (separatorIndex < 0) separatorIndex = 0;

            // keep log tail
            var before = lines.Skip(separatorIndex + 1).ToList();

            // new head   
            var newHeader = BuildSystemInfo().Split(new[] { Environment.NewLine },
                                                         StringSplitOptions.None).ToList();
            // The separator must be written exactly as LogSeparator, because later trims and
            // header updates locate it by full-line equality.
            newHeader.Add(LogSeparator);

            File.WriteAllLines(fileName, newHeader.Concat(before));
        }
    }
}//end of class
