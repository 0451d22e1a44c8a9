using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Xunit;

namespace ORD.Utilities.Tests
{
    public class NavigateTests
    {
        /// <summary>
        /// Model A has three stations along y = 20, B has one, and Empty is a bare name with no
        /// attachments. A comes first, so it is the active model once the design opens.
        /// </summary>
        const string Design = "A,STA 1+00,10,20,0\nA,STA 1+50,30,20,0\nA,STA 2+00,50,20,0\nB,STA 5+00,-5,7,1\nEmpty\n";
        /// <summary>
        /// Reassigned by every WithDialog run, which works because xUnit does not run tests of one
        /// class at the same time.
        /// </summary>
        static StringWriter output;

        /// <summary>As the host does, on a UI thread of its own: opens the design, keys in
        /// "mdl load XSNavigate" and "XSNAVIGATE", runs the body on the dialog, then unloads.</summary>
        static void WithDialog(Action<XSNavigateForm> body, string design = Design)
        {
            // Set on the UI thread and read here only after Join, so the failure is raised on the
            // test's own thread.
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
                // Runs whether or not the body failed, so the next test finds the add-in unloaded
                // and its dialog closed.
                Keyin("mdl unload XSNavigate");
                Console.SetOut(console);
                File.Delete(path);
            });
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                // Capture keeps the original stack trace instead of starting a new one here.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        static void Keyin(string keyin)
        {
            Session.Instance.Keyin(keyin);
            // Processes pending window messages so that work the key-in queued has finished before
            // the test asserts.
            Application.DoEvents();
        }

        static ComboBox Stations(Form form) => (ComboBox)form.Controls["cboStation"];

        static void Click(Form form, string button) => ((Button)form.Controls[button]).PerformClick();

        /// <summary>
        /// DPoint3d is a struct, so Equal compares X, Y and Z field by field.
        /// </summary>
        static void AssertCentre(double x, double y, double z) => Assert.Equal(new DPoint3d(x, y, z), Session.GetActiveViewport().Center);

        [Fact]
        public void LoadRunsAddInAndUnloadClosesDialog()
        {
            WithDialog(form =>
            {
                Assert.IsType<XSNavigateAddIn>(XSNavigateAddIn.Addin);
                Assert.NotEqual("", XSNavigateAddIn.AppPath);
                // After this unload, WithDialog's own unload only prints "is not loaded".
                Keyin("mdl unload XSNavigate");
                Assert.True(form.IsDisposed);
            });
        }

        [Fact]
        public void KeyinShowsVersionedDialogOnce()
        {
            WithDialog(form =>
            {
                Assert.Equal("Navigate Cross Sections - v01.00.00", form.Text);
                Keyin("XSNAVIGATE");
                Assert.Same(form, XSNavigateAddIn.ActiveForm);
                Assert.True(form.Visible);
            });
        }

        [Fact]
        public void DialogListsActiveModelStationsAndZoomsToFirst()
        {
            WithDialog(form =>
            {
                Assert.Equal(new[] { "STA 1+00", "STA 1+50", "STA 2+00" }, Stations(form).Items.Cast<string>());
                Assert.Equal(0, Stations(form).SelectedIndex);
                AssertCentre(10, 20, 0);
                // The host has no handler for this key-in, so Session prints it with the "Key-in:
                // " prefix.
                Assert.Contains("Key-in: Update View Extended All", output.ToString());
            });
        }

        [Fact]
        public void EmptyModelListsNothingAndLeavesView()
        {
            WithDialog(form =>
            {
                Assert.Empty(Stations(form).Items);
                Assert.Equal(-1, Stations(form).SelectedIndex);
                // Empty output means nothing zoomed (Viewport.Zoom prints) and no key-in went
                // unhandled.
                Assert.Equal("", output.ToString());
            }, "Empty\nA,STA 1+00,10,20,0\n");
        }

        [Fact]
        public void ChoosingOrTypingStationCentresView()
        {
            WithDialog(form =>
            {
                Stations(form).SelectedIndex = 2;
                AssertCentre(50, 20, 0);
                Stations(form).Text = "STA 1+50";
                AssertCentre(30, 20, 0);
            });
        }

        [Fact]
        public void StepButtonsMoveSelectionAndView()
        {
            WithDialog(form =>
            {
                Click(form, "btnNextSection");
                AssertCentre(30, 20, 0);
                Click(form, "btnLastSection");
                AssertCentre(50, 20, 0);
                Click(form, "btnPreviousSection");
                AssertCentre(30, 20, 0);
                Click(form, "btnFirstSection");
                AssertCentre(10, 20, 0);
            });
        }

        [Fact]
        public void StepButtonsStopAtBoundsAndStartFromNoSelection()
        {
            WithDialog(form =>
            {
                // At index 0 Previous stays put. At index 2 Next stays put. From no selection,
                // Previous leaves it at -1 and Next goes to 0.
                Click(form, "btnPreviousSection");
                Assert.Equal(0, Stations(form).SelectedIndex);
                Click(form, "btnLastSection");
                Click(form, "btnNextSection");
                Assert.Equal(2, Stations(form).SelectedIndex);
                Stations(form).SelectedIndex = -1;
                Click(form, "btnPreviousSection");
                Assert.Equal(-1, Stations(form).SelectedIndex);
                Click(form, "btnNextSection");
                Assert.Equal(0, Stations(form).SelectedIndex);
            });
        }

        [Fact]
        public void ActiveModelChangeRefreshesList()
        {
            WithDialog(form =>
            {
                Keyin("model active B");
                Assert.Equal(new[] { "STA 5+00" }, Stations(form).Items.Cast<string>());
                AssertCentre(-5, 7, 1);
            });
        }

        [Fact]
        public void ClosedDialogIgnoresModelChangeAndReopensFresh()
        {
            WithDialog(form =>
            {
                form.Close();
                Keyin("model active B");
                // The closed dialog no longer reacts, so the view keeps its first zoom to A's
                // first station.
                AssertCentre(10, 20, 0);
                Keyin("XSNAVIGATE");
                Assert.NotSame(form, XSNavigateAddIn.ActiveForm);
                // The new dialog lists model B, which is still active, and zooms to its only
                // station.
                Assert.Equal("STA 5+00", Stations(XSNavigateAddIn.ActiveForm).Text);
                AssertCentre(-5, 7, 1);
            });
        }

        [Fact]
        public void ActiveFileAndModelAreTheHosts()
        {
            WithDialog(form =>
            {
                Keyin("model active Empty");
                Assert.Same(Session.Instance.GetActiveDgnFile(), XSNavigateAddIn.ActiveDgnFile());
                Assert.Same(Session.Instance.GetActiveDgnModel(), XSNavigateAddIn.ActiveDgnModel());
                Assert.Empty(XSNavigateAddIn.ActiveDgnModel().GetDgnAttachments());
            });
        }
    }
}
