using System.Windows.Forms;
using System.Threading;

namespace VelviFen {
	public partial class Focuser : Form {
        /// <summary>
        /// Starts owned by the thread that runs the static initializer.
        /// </summary>
        private static Mutex logmutex = new Mutex(true);

        /// <summary>
        /// General settings
        /// </summary>
        public static double StepSizeLimit = 50;

        /// <summary>
        /// Temperature compensation settings
        /// </summary>
        public static long temppos1 = 0;
        /// <summary>
        /// Second reference point, paired with temptemp2, as temppos1 is with temptemp1.
        /// </summary>
        public static long temppos2 = 0;
        public static double temptemp1 = 0.0;
        public static double temptemp2 = 0.0;
        public static bool callrefocusnow = false;
        public static int tempcompisavailable = 0;
        
        /// <summary>
        /// Logging variables
        /// </summary>
        public static bool LoggingEnabled = false;
        public static bool tempLoggingEnabled = false;
        public static bool positionLoggingEnabled = false;

        /// <summary>
        /// The file dialog that the restore handler opens.
        /// </summary>
        public static OpenFileDialog ofd = new OpenFileDialog();
        /// <summary>
        /// Static and shared by every Focuser instance.
        /// </summary>
        public static bool updatingstepmodelistbox = false;

        /// <summary>
        /// Jogging flag
        /// </summary>
        public static bool joggingTimerActive = false;
    }
}
