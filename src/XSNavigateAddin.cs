/*
 * Registers the add-in with MicroStation under the task ID "XSNavigate" and publishes shared
 * static state for the rest of the program. The constructor stores the loaded instance in Addin,
 * which the key-in uses to show the dialog and the form uses to subscribe to model changes. Run
 * then works out AppPath. ActiveDgnFile and ActiveDgnModel wrap the session's active file and
 * model so callers need not reach for Session themselves.
 */
using System;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;

namespace ORD.Utilities
{
    [AddIn(MdlTaskID = "XSNavigate")]
    public class XSNavigateAddIn : AddIn
    {
        /// <summary>
        /// Runs before Run, so Addin is set before any key-in can show the form.
        /// </summary>
        XSNavigateAddIn(IntPtr mdlDesc) : base(mdlDesc)
        {
            XSNavigateAddIn.Addin = this;
        }
        /// <summary>
        /// AddIn run.
        /// </summary>
        /// <param name="commandLine">Optional argument passed via key-in.</param>
        /// <returns></returns>
        protected override int Run(string[] commandLine)
        {
            // Both handlers are empty, so subscribing them has no effect beyond registration.
            this.ReloadEvent += new ReloadEventHandler(XSNavigate_ReloadEvent);
            this.UnloadedEvent += new UnloadedEventHandler(XSNavigate_UnloadedEvent);
            SetAppPath();
            return 0;
        }
        /// <summary>
        /// AddIn reload event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void XSNavigate_ReloadEvent(AddIn sender, ReloadEventArgs eventArgs) { }
        /// <summary>
        /// AddIn unload event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void XSNavigate_UnloadedEvent(AddIn sender, UnloadedEventArgs eventArgs) { }

        public static DgnFile ActiveDgnFile()
        {
            return Session.Instance.GetActiveDgnFile();
        }
        public static DgnModel ActiveDgnModel()
        {
            return Session.Instance.GetActiveDgnModel();
        }
        protected override void OnUnloading(UnloadingEventArgs eventArgs)
        {
            base.OnUnloading(eventArgs);
        }
        private static void SetAppPath()
        {
            System.Reflection.AssemblyName assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            string codeBaseValue = assemblyName.CodeBase.Substring(8);
            AppPath = System.IO.Path.GetDirectoryName(codeBaseValue);
        }
        private static System.Resources.ResourceManager resourceManager
        {
            get { return Utilities.Properties.Resources.ResourceManager; }
        }

        /// <summary>
        /// Assigned in the constructor and read by the key-in and the form.
        /// </summary>
        public static AddIn Addin = null;
        /// <summary>
        /// Set each time ShowForm shows the dialog.
        /// </summary>
        public static XSNavigateForm ActiveForm = null;
        public static string AppPath = "";
    }
}
