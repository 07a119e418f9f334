using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Management;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.Win32;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Class to create BIOS password and save it to site components
    /// </summary>
    public class MIKBIOSPassword
    {
        private static ILogger log = null;
        private MIKSCCM m_MIKSCCM;
        private string m_BCUInstallLocation = "";
        private string m_HPPasswordUtility = "HPQPswd.exe";
        private bool m_PasswordUtilityExited = false;

        /// <summary>
        /// Constructor for MIKBIOSPassword
        /// </summary>
        /// <param name="mikSCCM">Instance of MIKSCCM class.</param>
        public MIKBIOSPassword(MIKSCCM mikSCCM)
        {
            log = LogService.GetInstance();
            m_MIKSCCM = mikSCCM;
            m_BCUInstallLocation = Environment.ExpandEnvironmentVariables(m_BCUInstallLocation);
        }

        /// <summary>
        /// Obtain the binary location for IXVEVO Bios Configuration Utility
        /// </summary>
        private void GetBCUBinaryLocation()
        {
            // The native registry view is tried first, then the 32-bit view under Wow6432Node.
            string binaryPath = WinRegistry.Read(RegistryHive.LocalMachine, "SOFTWARE\\IXVEVO\\MIK\\Paths", "BcuBinaryPath");
            if (binaryPath == null)
            {
                binaryPath = WinRegistry.Read(RegistryHive.LocalMachine, "SOFTWARE\\Wow6432Node\\IXVEVO\\MIK\\Paths", "BcuBinaryPath");
                if (binaryPath == null)
                {
                    log.Error("Failed to read the registry value for BCU binary path from \"IXVEVO\\MIK\\Paths\"");
                }
            }
            if (binaryPath != null)
            {
                binaryPath = Environment.ExpandEnvironmentVariables(binaryPath);
                string hppwdUtilityLocation = Path.Combine(binaryPath, m_HPPasswordUtility);
                // A registry path only counts if the utility executable actually exists there.
                // Otherwise the location is cleared and the installed-product query below is used
                // instead.
                if (!File.Exists(hppwdUtilityLocation))
                {
                    log.Error(string.Format("\"{0}\" doesn't exist at path \"{1}\". Retrieving from Win32_Product WMI Provider", m_HPPasswordUtility, hppwdUtilityLocation));
                    m_BCUInstallLocation = "";
                }
                else
                {
                    m_BCUInstallLocation = binaryPath;
                    return;
                }
            }
            ManagementScope ms = new ManagementScope(@"\\localhost\ROOT\CIMV2");
            string query = @"SELECT * FROM Win32_Product WHERE Name='IXVEVO BIOS Configuration Utility'";            
            ObjectQuery objQuery = new ObjectQuery(query);
            ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(ms, objQuery);
            // Only the first matching product is used. If none is found, the location stays empty
            // and InvokeHPPasswordUtility reports BCU_NOT_INSTALLED.
            foreach (ManagementObject app in objSearcher.Get())
            {
                m_BCUInstallLocation = Convert.ToString(app["InstallLocation"]);
                break;
            }
        }

        /// <summary>
        /// Creates IXVEVO BIOS password based on textString passed into this function.
        /// </summary>
        /// <param name="password">Password in string datatype to be saved in BIOS</param>
        /// <param name="base64Password">Base64 encoded password </param>
        /// <returns>MIKResult</returns>
        public MIKResult CreateBiosPassword(string password, ref string base64Password)
        {
            // randomly generated temporary file name
            string passwordBinFile = Path.GetTempFileName();
            // The utility location is resolved again on every call, so a later install or a
            // registry change is picked up.
            GetBCUBinaryLocation();
            // Create the "*.bin " file using IXVEVO Password Creation utility
            // provided by the Bios Configuration Utility.
            if (!password.Equals(""))
            {
                // An empty password skips creation entirely and returns SUCCESS with
                // base64Password left as the caller passed it.
                MIKResult result = InvokeHPPasswordUtility(password, passwordBinFile);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }
                // The bin file is a binary file, so we read the file in Byte mode
                // we read this to write it into Site Configuration Manager
                byte[] passwordBinArray = ReadPasswordBinFile(passwordBinFile);
                // Convert to Base64 string so we can save it in Site Configuration Manager
                base64Password = Convert.ToBase64String(passwordBinArray);
                
                // cleanup. Delete the *.bin file.
                if (File.Exists(passwordBinFile))
                {
                    File.Delete(passwordBinFile);
                }
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Store the IXVEVO BIOS password as a property in the site control file.
        /// </summary>
        /// <param name="base64Password">Base 64 encoded BIOS password string</param>
        /// <returns>MIKResult</returns>
        private MIKResult StoreBiosPassword(string base64Password)
        {
            // All site-wide passwords share the single property name GlobalBiosPassword, so each
            // store replaces the previous value.
            return m_MIKSCCM.StorePropertyInSiteControlFile("GlobalBiosPassword", base64Password);
        }

        /// <summary>
        /// Stores the IXVEVO BIOS and login password in given collection.
        /// </summary>
        private MIKResult StoreBiosPassword(string base64Password, string collectionName)
        {
            return m_MIKSCCM.StorePasswordInSMSCollection(base64Password, collectionName);
        }

        /// <summary>
        /// Create Bios password and Stores the IXVEVO BIOS and login password in SCCM site
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="applyPasswordToAllCollections">Whether the password should be applied to all collections.</param>
        /// <returns>(MIKResult)Returns MIKResult.SUCCESS/FAILED</returns>
        public MIKResult CreateAndStoreBiosPassword(string password, bool applyPasswordToAllCollections = false)
        {
            string base64BiosPassword = "";
            // Write Bios Password
            MIKResult result = CreateBiosPassword(password, ref base64BiosPassword);
            if (result != MIKResult.SUCCESS)
            {
                log.Error("Failed to create BIOS password");
                return result;
            }

            // Store Bios Password
            result = StoreBiosPassword(base64BiosPassword);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            if (applyPasswordToAllCollections)
            {
                IResultObject collections = null;

                try
                {
                    // Only collections that are not built in get the password.
                    string custom_query = string.Format("select * from SMS_Collection where IsBuiltIn = 0");

                    collections = m_MIKSCCM.RunQuery(custom_query);          
                }
                catch (Exception e)
                {                    
                    return MIKResult.FAILED;
                }
                // The first collection that fails stops the loop. Collections already written keep
                // the new password, and the site-wide value is not rolled back.
                foreach (IResultObject result1 in collections)
                {
                    string teamName = result1["Name"].StringValue;
                    result = StoreBiosPassword(base64BiosPassword, teamName);
                    if (result != MIKResult.SUCCESS)
                    {
                        log.Error("Failed to create & store BIOS password");
                        return result;
                    }
                }
            }
            return MIKResult.SUCCESS;            
        }

        /// <summary>
        /// Create Bios password and Stores the IXVEVO BIOS and login password in provided SCCM collection
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="collectionName">Collection Name to apply password</param>
        /// <returns>(MIKResult)Returns MIKResult.SUCCESS/FAILED</returns>
        public MIKResult CreateAndStoreBiosPassword(string password, string collectionName)
        {
            string base64BiosPassword = "";
            // Write Bios Password
            MIKResult result = CreateBiosPassword(password, ref base64BiosPassword);
            if (result != MIKResult.SUCCESS)
            {
                log.Error("Failed to create BIOS password");
                return result;
            }

            // Store Bios Password
            result = StoreBiosPassword(base64BiosPassword, collectionName);

            if (result != MIKResult.SUCCESS)
            {
                return result;
            }
           
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Retrieve the BIOS password that is stored as a property in site control file
        /// <seealso cref="MIKSCCM.RetrievePropertyInSiteControlFile"/>        
        /// </summary>
        /// <param name="base64Password">Base 64 encoded BIOS password string</param>
        /// <returns>MIKResult</returns>
        public MIKResult RetrieveBiosPassword(ref string base64Password)
        {
            return m_MIKSCCM.RetrievePropertyInSiteControlFile("GlobalBiosPassword", ref base64Password);            
        }

        /// <summary>
        /// Retrieves the BIOS password for the given collection name.
        /// <seealso cref="MIKSCCM.RetrievePasswordFromSMSCollection"/>        
        /// </summary>
        /// <param name="base64Password">Base 64 encoded BIOS password string</param>
        /// <param name="collectionName">Collection from where password is to be retrieved.</param>
        /// <returns>MIKResult</returns>
        public MIKResult RetrieveBiosPassword(ref string base64Password, string collectionName)
        {
            return m_MIKSCCM.RetrievePasswordFromSMSCollection(ref base64Password, collectionName);
        }

        /// <summary>
        /// Invokes the HPQPswd.exe from "Bios Configuration Utility" with the password passed.
        /// It creates file "passwordBinFile" that contains the IXVEVO BIOS password.
        /// <see cref="Process"/>
        /// </summary>
        /// <param name="password">IXVEVO BIOS password</param>
        /// <param name="passwordBinFile">Binary file name from HPQPswd.exe</param>
        private MIKResult InvokeHPPasswordUtility(string password, string passwordBinFile)
        {
            // An empty location means neither the registry nor the installed-product query found
            // the utility.
            if (m_BCUInstallLocation.Equals(""))
            {
                log.Error("IXVEVO BIOS Configuration Utility is not found.");
                return MIKResult.BCU_NOT_INSTALLED;
            }

            string passwordUtilityLocation = Path.Combine(m_BCUInstallLocation, m_HPPasswordUtility);
            if (!File.Exists(passwordUtilityLocation))
            {
                log.Error(string.Format("\"{0}\" doesn't exist at path \"{1}\"", m_HPPasswordUtility, passwordUtilityLocation));
                return MIKResult.UNABLE_TO_RETRIEVE_PASSWORD_UTILITY;
            }

            StringBuilder arguments = new StringBuilder();
            // Each value sits inside double quotes, so embedded quotes and the backslashes before
            // them must be escaped. Otherwise a quote in the password would end the argument
            // early.
            arguments.AppendFormat("/s /p\"{0}\" /f\"{1}\"", QuoteArgumentContent(password), QuoteArgumentContent(passwordBinFile));

            int milliseconds = 0;
            Process process = null;
            try
            {
                // The flag is reset before starting because the same instance may run the utility
                // more than once.
                m_PasswordUtilityExited = false;
                process = new Process();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = passwordUtilityLocation;
                process.StartInfo.Arguments = arguments.ToString();
                // Exited is raised only when EnableRaisingEvents is true. Without it, the loop
                // below would always time out.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(PasswordUtilityExited);
                process.Start();
            }
            catch (Exception e)
            {
                log.Error(string.Format("Unable to invoke the application \"{0}\"", passwordUtilityLocation), e);
                return MIKResult.UNABLE_TO_INVOKE_PASSWORD_UTILITY;
            }

            // The counter is checked before sleeping, so the loop gives up after about 50 sleeps
            // of 100 ms, roughly 5 seconds. The process is not stopped on timeout.
            while (!m_PasswordUtilityExited)
            {
                milliseconds += 100;
                // wait for 5 seconds for this to finish, else ABORT!!
                if (milliseconds > 5000)
                {
                    break;
                }
                // One tenth of a second
                Thread.Sleep(100);
            }
            if (milliseconds > 5000)
            {
                log.Error("Timeout occurred while creating password");
                return MIKResult.TIMEOUT_OCCURRED_WHILE_CREATING_PASSWORD;
            }
            // SUCCESS here means the process exited with a zero exit code.
            if (process.ExitCode != 0)
            {
                log.Error(string.Format("\"{0}\" exited with code {1}", m_HPPasswordUtility, process.ExitCode));
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Escapes quotes and the backslashes before them so the value stays within its quoted argument.
        /// </summary>
        /// <param name="value">Argument content</param>
        internal static string QuoteArgumentContent(string value)
        {
            StringBuilder sb = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes not followed by a quote are written back unchanged.
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled because the caller adds a closing quote right
            // after. For example, C:\dir\ becomes C:\dir\\, so the closing quote is not escaped.
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

        /// <summary>
        /// Event handler for HPQPswd.exe
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Arguments</param>
        private void PasswordUtilityExited(object sender, EventArgs e)
        {
            // This runs on a thread-pool thread. The waiting loop sees the change by polling the
            // flag.
            m_PasswordUtilityExited = true;
        }

        /// <summary>
        /// Reads the BIOS password in binary file "*.bin" and returns it as a byte array.
        /// </summary>
        /// <param name="passwordBinFile">*.bin file having encrypted BIOS password.</param>
        private byte[] ReadPasswordBinFile(string passwordBinFile)
        {            
            using (BinaryReader reader = new BinaryReader(File.Open(passwordBinFile, FileMode.Open, FileAccess.Read)))
            {
                int length = 0;
                // The file length is assumed to fit in an int.
                int count = (int)(reader.BaseStream.Length);
                byte[] data = new byte[count];

                // ReadBytes may return fewer bytes than requested, so reading repeats until the
                // whole length is copied.
                while (length < count)
                {
                    var bytesRead = reader.ReadBytes(count - length);
                    System.Buffer.BlockCopy(bytesRead, 0, data, length, bytesRead.Length);
                    length += bytesRead.Length;
                }

                return data;
            }           
        }
    }
}
