// Stand-in for NetSparkleUpdater and NetSparkleUpdater.UI.WPF (not served by NuGet here), with the
// members that MainWindow.xaml.cs and Core/Logger/AppLogger.cs use. It contacts no feed and
// downloads nothing: StartLoop only logs that update checks are off, so DownloadFinished and
// PreparingToExit are never raised.
using System;
using System.Drawing;
using System.Net;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;

namespace NetSparkleUpdater.Interfaces {
    public interface ILogger {
        void PrintMessage(string message, params object[] arguments);
    }
}

namespace NetSparkleUpdater.Enums {
    public enum SecurityMode { OnlyVerifySoftwareDownloads }
}

namespace NetSparkleUpdater.SignatureVerifiers {
    public class Ed25519Checker {
        public Ed25519Checker(Enums.SecurityMode mode, string publicKey, string publicKeyFile, bool readFileBeingVerifiedInChunks, int chunkSize) {
        }
    }
}

namespace NetSparkleUpdater.UI.WPF {
    public class UIFactory {
        public UIFactory(ImageSource applicationIcon) {
        }
    }

    public static class IconUtilities {
        public static ImageSource ToImageSource(Icon icon) {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}

namespace NetSparkleUpdater {
    public class SparkleUpdater {
        private readonly string _appcastUrl;

        /// <summary>
        /// The verifier is dropped and nothing is ever checked. The real SparkleUpdater uses it to
        /// verify the signatures of the updates it downloads.
        /// </summary>
        public SparkleUpdater(string appcastUrl, Ed25519Checker signatureVerifier) {
            _appcastUrl = appcastUrl;
        }

        public object UIFactory { get; set; }
        public bool RelaunchAfterUpdate { get; set; }
        public bool ShowsUIOnMainThread { get; set; }
        public string TmpDownloadFilePath { get; set; }
        public SecurityProtocolType SecurityProtocolType { get; set; }
        public ILogger LogWriter { get; set; }

        public event EventHandler DownloadFinished;
        public event EventHandler PreparingToExit;

        public void StartLoop(bool doInitialCheck, bool forceInitialCheck) {
            LogWriter?.PrintMessage("Update checks are off in this build; {0} is not contacted", _appcastUrl);
        }
    }
}
