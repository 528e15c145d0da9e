/*
 * UI-side actions for callers that have no view model commands: opening help, license and
 * disclosure documents, the explorer and a web page, and extracting embedded resources. Embedded
 * files are read from this assembly's manifest resources by their full resource name. Documents
 * are written to a fixed folder under CommonApplicationData through CreateFilename and opened with
 * ShowFile, which relies on the shell's file associations. Most methods log and swallow their
 * exceptions. ShowFossDisclosure and RetrieveZenlelioLogo let failures propagate.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using log4net;
using Zenlelio.Micro.SuiteInstaller.Base.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;
using Zenlelio.Micro.SuiteInstaller.Core.Resources;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    /// <summary>
    /// These commands are to be called from within classes that aren't inheriting from Observable such as
    /// Converters.
    /// </summary>
    public static class ExternalCommands
    {
        public static void ShowFossDisclosure()
        {
            // This passes a full manifest resource name. A missing resource throws from
            // GetEmbeddedResourceStream.
            ShowEmbeddedFile("Zenlelio.Micro.SuiteInstaller.Core.Resources.FOSS Disclosure Statement.txt");
        }

        public static void OpenUserGuide(string helpId = null, string taxonomyId = null)
        {
            ILocalizeManager localizeManager = ServiceLocator.GetInstance<ILocalizeManager>();
            string twoLetterISOLanguageName = localizeManager.CurrentCulture.TwoLetterISOLanguageName;

            // The path is a zenlelio-help: URI, so UseShellExecute is needed to hand it to the
            // registered protocol handler.
            string helpViewerUri = HelpViewer.GetHelpViewerPath(twoLetterISOLanguageName, helpId, taxonomyId);

            // The language comes from the localize manager's current culture, and HelpViewer maps
            // it to a content language.
            var startInfo = new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = helpViewerUri,
                                UseShellExecute = true,
                                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                            };

            System.Diagnostics.Process.Start(startInfo);

            logger.Info("Starting Help Viewer process '" + startInfo.FileName + "'.");
        }

        public static void OpenTermsAndConditions()
        {
            // The license PDF comes from a byte array resource, not a manifest stream.
            ShowEmbeddedPDF("EULA.pdf", BinaryResources.SoftwareLicenseAgreement);
        }

        public static void OpenOfflineModeHelpPage()
        {
            WebUtils.OpenUrlInBrowser("https://www.microscopy-vendor.example/microscopy/home.html");
        }

        /// <summary>
        /// Extracts the embedded setup executable to downloadTarget. Write failures are logged, not
        /// thrown.
        /// </summary>
        public static void RetrieveSetupExeToDownloadTarget(string downloadTarget)
        {
            RetrieveEmbeddedResourceToTarget("Zenlelio.Micro.SuiteInstaller.Core.Resources.Setup.exe", downloadTarget);
        }

        /// <summary>
        /// The image is sized to the bitmap's own pixel dimensions. An unknown imageName throws
        /// instead of returning an empty image.
        /// </summary>
        public static Image RetrieveZenlelioLogo(string imageName = "Applogo64px.bmp")
        {
            var img = new Image();
            Stream resource = GetEmbeddedResourceStream("Zenlelio.Micro.SuiteInstaller.Core.Resources." + imageName);
            if (resource != null)
            {
                var source = BitmapFrame.Create(resource);
                img.Source = source;
                img.Width = img.Source.Width;
                img.Height = img.Source.Height;
            }
            return img;
        }

        public static void OpenExplorer(string folderPath)
        {
            // Shell execution opens the path with its associated handler, which is the explorer
            // for a folder.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folderPath) { UseShellExecute = true });
        }

        /// <summary>
        /// Copies the license PDF into a shared folder under CommonApplicationData and overwrites
        /// any existing copy. Folder or write failures are only logged.
        /// </summary>
        public static void CopyTermsAndConditionsToSharedFolder()
        {
            string commonDataDirectory = string.Empty;

            try
            {
                commonDataDirectory = Path.Combine(Environment.SpecialFolder.CommonApplicationData.GetFolder(), "Carl Zenlelio", "Microscopy License Agreement");
                if (!Directory.Exists(commonDataDirectory))
                {
                    Directory.CreateDirectory(commonDataDirectory);
                }

                var eulaFullPath = Path.Combine(commonDataDirectory, "EULA.pdf");
                byte[] eulaResource = BinaryResources.SoftwareLicenseAgreement;

                File.WriteAllBytes(eulaFullPath, eulaResource);
            }
            catch (Exception e)
            {
                logger.Error("Exception while copying terms and conditions to " + commonDataDirectory + ".", e);
            }
        }

        /// <summary>
        /// This has no try: a missing resource or a write failure throws to the caller. The file is
        /// closed before ShowFile, so the viewer opens a finished file.
        /// </summary>
        private static void ShowEmbeddedFile(string filename)
        {
            Stream resource = GetEmbeddedResourceStream(filename);

            string resFileName = CreateFilename(filename);

            using (var writeStream = new FileStream(resFileName, FileMode.Create))
            {
                resource.CopyTo(writeStream);
                writeStream.Flush();    // Copy to file and close it, so timestamp gets written
            }

            ShowFile(resFileName);
        }

        /// <summary>
        /// All failures, including those from ShowFile, are logged here and not rethrown.
        /// </summary>
        private static void ShowEmbeddedPDF(string filename, byte[] data)
        {
            try
            {
                string resFileName = CreateFilename(filename);

                // write them in every case, maybe they got changed due to an update
                File.WriteAllBytes(resFileName, data);

                ShowFile(resFileName);
            }
            catch (Exception e)
            {
                logger.Error("Exception while accessing " + filename, e);
            }
        }

        /// <summary>
        /// Builds the file path by joining strings with a backslash, for example
        /// CommonApplicationData\Carl Zenlelio\MicroscopyInstaller\EULA.pdf, and creates its folder.
        /// </summary>
        private static string CreateFilename(string filename)
        {
            string tmpDir = Environment.SpecialFolder.CommonApplicationData.GetFolder() 
                            + @"\" + @"Carl Zenlelio\MicroscopyInstaller";
            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(tmpDir);
            string resFileName = tmpDir + @"\" + filename;
            return resFileName;
        }

        /// <summary>
        /// Hands the path to the explorer, which opens it with its associated application. A
        /// missing file or a failed launch does nothing visible.
        /// </summary>
        private static void ShowFile(string resFileName)
        {
            try
            {
                if (File.Exists(resFileName))
                {
                    System.Diagnostics.Process.Start("explorer", resFileName);
                }
            }
            catch
            {
            }
        }

        private static void RetrieveEmbeddedResourceToTarget(string resourceName, string fullPath)
        {
            Stream resource = GetEmbeddedResourceStream(resourceName);

            try
            {
                // If a write throws, the handle is only closed when the object is finalized.
                Stream file = File.Create(fullPath);

                // Copies in 1024-byte chunks until Read returns 0 at the end of the resource.
                var buffer = new byte[1024];
                int cnt;
                while ((cnt = resource.Read(buffer, 0, 1024)) > 0)
                {
                    file.Write(buffer, 0, cnt);
                }

                file.Close();
            }
            catch (Exception e)
            {
                logger.Error("Exception while retrieving embedded resource to file", e);
            }
        }

        /// <summary>
        /// Never returns null: an unknown name throws with the resource and assembly names in the
        /// message.
        /// </summary>
        private static Stream GetEmbeddedResourceStream(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource = assembly.GetManifestResourceStream(resourceName);
            if (resource == null)
            {
                throw new Exception($"Could not locate embedded resource '{resourceName}' in assembly '{assembly.GetName().Name}'");
            }

            return resource;
        }

        private static readonly ILog logger = LoggerFactory.GetLogger();
    }
}
