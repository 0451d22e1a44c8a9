/*
 * Opens the cross-section navigation dialog when the key-in runs, passing the shared add-in
 * instance.
 */
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;

namespace ORD.Utilities
{
    class KeyinCommands
    {
        public static void Start(string unparsed)
        {
            XSNavigateForm.ShowForm(XSNavigateAddIn.Addin);
        }
    }
}
