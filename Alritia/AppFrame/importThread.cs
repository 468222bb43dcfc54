/*
 * Runs a file import on a background thread. importData starts a thread that copies the file into
 * a fresh temporary folder and has a download object process it, holding a mutex shared by all
 * instances while it does so. The thread then passes the returned text and rfindex to defame
 * through apfame.BeginInvoke.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace Alritia.AppFrame
{
    public class importThread
    {
        private AppFramework      apfame;
        private DeFrameImport     defame;
        private string            filename;
        private string            rfindex;

        public importThread(AppFramework apf, DeFrameImport def, string fname, string rindex)
        {
            apfame   = apf;
            defame   = def;
            Filename = fname;
            Rfindex  = rindex;
        }

        delegate void myDelegate();
        private myDelegate mydelegate;
        private string strimport = "";

        public string Filename
        {
            set
            {
                filename = value;
            }
            get
            {
                return filename;
            }
        }

        public string Rfindex
        {
            set
            {
                rfindex = value;
            }
            get
            {
                return rfindex;
            }
        }

        /// <summary>
        /// Static, so imports from every instance run one at a time; finally releases it even if
        /// deimportData throws, though the callback is then skipped.
        /// </summary>
        private static Mutex mutex = new Mutex();

        private void MyEvent()
        {
            mutex.WaitOne();
            try
            {
                Thread.Sleep(500);
                mydelegate();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
            // Called after the release, so the next import need not wait for the callback.
            apfame.BeginInvoke(defame, new object[] { strimport, rfindex });
        }

        private void deimportData()
        { 
            download winDownload = new download();
            Guid guid = Guid.NewGuid();
            // Format "n" gives 32 hex digits without hyphens, giving each import its own folder.
            string tmppath = AppFramework.AppPath + @"\downtemp\" + guid.ToString("n");
            if (Directory.Exists(tmppath) == false)
            {
                Directory.CreateDirectory(tmppath);
            }
            File.Copy(filename, tmppath + @"\data.db", true);
            winDownload.FileName = tmppath + @"\data.db";
            winDownload.handleDataFileStart += new handleDataFileStartEventHandler(AppFramework.instance().handleDataFileStart);
            strimport = winDownload.setUnzipFileAndSql();
        }

        public void importData()
        {
            System.Threading.Thread thread = null;
            // Must be set before the thread starts, since MyEvent calls it unchecked.
            mydelegate = new myDelegate(this.deimportData);
            thread = new Thread(new ThreadStart(MyEvent));
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
