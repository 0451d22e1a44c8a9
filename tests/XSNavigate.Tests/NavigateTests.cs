using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using ORD.Utilities;
using Xunit;

namespace ORD.Utilities.Tests
{
    public class NavigateTests
    {
        const string Design = "A,STA 1+00,10,20,0\nA,STA 1+50,30,20,0\nA,STA 2+00,50,20,0\nB,STA 5+00,-5,7,1\nEmpty\n";
        static StringWriter output;

        /// <summary>
        /// As the host does, on a UI thread of its own: opens the design, keys in "mdl load XSNavigate"
        /// and "XSNAVIGATE", runs the body on the dialog, then unloads the add-in.
        /// </summary>
        static void WithDialog(Action<XSNavigateForm> body, string design = Design)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                TextWriter console = Console.Out;
                Console.SetOut(output = new StringWriter());
                string path = Path.GetTempFileName();
                try
                {
                    File.WriteAllText(path, design);
                    Session.Instance.OpenDesign(path);
                    Keyin("mdl load XSNavigate");
                    Keyin("XSNAVIGATE");
                    body(XSNavigateAddIn.ActiveForm);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finally
                {
                    Keyin("mdl unload XSNavigate");
                    Console.SetOut(console);
                    File.Delete(path);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        static void Keyin(string keyin)
        {
            Session.Instance.Keyin(keyin);
            Application.DoEvents();
        }

        static ComboBox Stations(Form form)
        {
            return (ComboBox)form.Controls["cboStation"];
        }

        static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        static void AssertCentre(double x, double y, double z)
        {
            Assert.Equal(new DPoint3d(x, y, z), Session.GetActiveViewport().Center);
        }

        [Fact]
        public void DialogListsActiveModelStationsAndZoomsToFirst()
        {
            WithDialog(form =>
            {
                Assert.Equal(new[] { "STA 1+00", "STA 1+50", "STA 2+00" }, Stations(form).Items.Cast<string>());
                Assert.Equal(0, Stations(form).SelectedIndex);
                AssertCentre(10, 20, 0);
                Assert.Contains("Key-in: Update View Extended All", output.ToString());
            });
        }
    }
}
